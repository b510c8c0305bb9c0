using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ConditionalEmail_Plugin
{
    class Email
    {
        /// <summary>
        /// The queue and account settings are static, so every caller shares them; EmailSetup
        /// replaces the settings for all messages still pending.
        /// </summary>
        private static List<MailMessage> messggiPendenti = new List<MailMessage>();
        private static String login ="";
        private static String password="";
        private static String smtpServer="";
        private static Int32 smtpport = 0;
        private static Boolean ssl = false;
        private static String mittente ="";
        private static String emailMittente="";


        /// <summary>
        /// Imposta i parametri dell'account usato per l'invio delle email
        /// </summary>
        /// <param name="_mittente">Nome visualizzato del mittente</param>
        /// <param name="_emailMittente">Indirizzo email del mittente</param>
        /// <param name="_login">Username per l'autenticazione SMTP</param>
        /// <param name="_password">Password per l'autenticazione SMTP</param>
        /// <param name="_smtpServer">Server smtp su cui verranno inviate le email</param>
        /// <param name="_port">Porta su cui il server SMTP rimarrà in ascolto</param>
        /// <param name="_ssl">Abilita o disabilita l'uso di SSL come protocollo di cifratura</param>
        public static void EmailSetup(String _mittente, String _emailMittente, String _login, String _password, String _smtpServer, Int32 _port = 587, Boolean _ssl = true)
        {
            login = _login;
            password = _password;
            smtpServer = _smtpServer;
            smtpport = _port;
            ssl = _ssl;
            mittente = _mittente;
            emailMittente = _emailMittente;
        
        }


        /// <summary>
        /// Metodo chiamato per la spedizione delle email in coda
        /// </summary>
        /// <returns>true when every queued message has been sent</returns>
        public static Boolean SendPendingEmails()
        {
            Boolean result = true;

            // A sent message leaves the queue, and so does one whose recipient the server refuses,
            // as it can never be sent. Any other failure (server unreachable, login refused) keeps
            // the message first in the queue and ends this call, so the next call sends it again.
            while (messggiPendenti.Count > 0)
            {
                Console.WriteLine("Sending email ");

                // A new client is built for each message and disposed by the using block after
                // sending.
                SmtpClient client = new SmtpClient(smtpServer, smtpport);

                //In caso di client SSL
                try
                {
                    if (ssl)
                    {
                        Console.WriteLine("SSL");
                        client.EnableSsl = true;
                        client.UseDefaultCredentials = false;
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;

                        NetworkCredential credenziali = new NetworkCredential(login, password);
                        client.Credentials = credenziali;

                        // The 20 s timeout is set only on the SSL path; the plain path keeps the
                        // SmtpClient default.
                        client.Timeout = 20000;
                    }
                    else
                    {

                        client.EnableSsl = false;
                        client.UseDefaultCredentials = false;
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;

                        NetworkCredential credenziali = new NetworkCredential(login, password);
                        client.Credentials = credenziali;

                    }


            


                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }

                try
                {

                    Console.WriteLine("TRY finale to " + messggiPendenti[0].To);
                    Console.WriteLine("TRY finale sender " + messggiPendenti[0].Sender);
                      
                    using (client)
                    {

                        client.Send(messggiPendenti[0]);
                    }
                    // This line runs only after Send returns without throwing, so reaching it
                    // means the send succeeded.
                    Console.WriteLine(DateTime.Now.ToString() + " Email spedita a: " + messggiPendenti[0].To.ToString() + " - " + messggiPendenti[0].Subject);

                }
                catch (SmtpFailedRecipientException r)
                {
                    Console.WriteLine(r.ToString());
                    result = false;
                }
                catch (Exception m)
                {
                    Console.WriteLine(m.ToString());
                    return false;
                }
                

                //L'email viene tolta dalla coda
                messggiPendenti.RemoveAt(0);
            }
            return result;
        }


        /// <summary>
        /// Mette in coda un'email da spedire. Per la spedizione effettiva va chiamato SendPendingEmails()
        /// </summary>
        /// <param name="emailDestinatario">Indirizzo a cui spedire l'email</param>
        /// <param name="oggetto">Oggetto dell'email</param>
        /// <param name="messaggio">messaggio dell'email</param>
        /// <returns>sempre true</returns>
        public static Boolean sendMail(string emailDestinatario,string oggetto, string messaggio)
      
        {

            MailMessage email = new MailMessage();
            
            //Destinatario
            Console.WriteLine("info: " + emailDestinatario + " Mit: " + emailMittente);
            // MailAddress throws on a malformed address. That exception goes up to the caller, and
            // the message is not queued.
            email.To.Add(new MailAddress(emailDestinatario, emailDestinatario));
            
            //Oggetto
            email.Subject = oggetto;

            //Mittente
            email.From = new MailAddress(emailMittente, mittente);
            
            //Testo dell'email
            email.IsBodyHtml = true;

            email.Body = messaggio;

            //Salviamo la mail in lista

            messggiPendenti.Add(email);

            return true;
        }
    }
}
