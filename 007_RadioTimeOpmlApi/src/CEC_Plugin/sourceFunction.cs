/*
 * Runs one of four shell commands over SSH on the host in ip whenever mainComponent changes,
 * choosing the command by the component's integer value. configure() must be called after
 * mainComponent is set, because it is what subscribes Component_Change. Each change opens a new
 * SSH connection with login and password, logs the chosen command through baseObject, runs it and
 * logs completion. Connection or command failures are only written to the console. Values outside
 * 0–3 run nothing but still log "Command complete".
 */
using System;
using System.Collections.Generic;
using Logic.Components;
using System.Linq;             // List manipulation required

using GarvoTix;
using GarvoTix.Components;
using System.Net.Sockets;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.IO.Ports;
using System.Security.Principal;
using System.CodeDom.Compiler;
using System.Security.Cryptography.X509Certificates;

using Logic;


using System.Net.NetworkInformation;

using Renci.SshNet;
 






namespace CEC_Plugin
{
    public class sourceFunction : WidgetBase
    {
        /// <summary>
        /// Must be assigned before any change arrives: every case and the completion message call
        /// EVEdebug on it, and a null here throws inside the try, so the failure is only printed.
        /// </summary>
        public CEC_Base baseObject;
        /// <summary>
        /// command1 to command4 answer component values 0 to 3 in that order.
        /// </summary>
        public string command1 = "";
        public string command2 = "";
        public string command3 = "";
        public string command4 = "";
        /// <summary>
        /// ip, login and password are read at each change, so new values take effect on the next
        /// connection.
        /// </summary>
        public string ip = "";
        public string login = "";
        public string password = "";



        /// <summary>
        /// Subscribes only when mainComponent is non-null; calling this twice adds the handler
        /// twice, so each change would run its command twice.
        /// </summary>
        public void configure()
        {
            if (mainComponent != null)
            {
                mainComponent.Change += Component_Change;
            }
        }


        void HandleMessageReceived(Object sender, String message)
        {
            System.Console.WriteLine(message);
           

        }
           


        async void Component_Change(object sender, ComponentChangeEventArgs ca)
        {

            string raspberryIP = ip;

            ConnectionInfo connectionInfo = new ConnectionInfo(
                raspberryIP,
                login,
                    new AuthenticationMethod[]
                    {
                            new PasswordAuthenticationMethod(login, password),
                            new PrivateKeyAuthenticationMethod(login)
                    }
                );

            try
            {
            // The using block disposes the client, closing the connection after every change.
            using (SshClient client = new SshClient(connectionInfo))
            {
                client.Connect();

                var value = mainComponent.getValueAsInt();
                System.Console.WriteLine(value);
                // For example a value of 2 runs command3.
                switch (value)
                {
                    case 0:
                        baseObject.EVEdebug(command1, null);
                        client.RunCommand(command1);
                        break;
                    case 1:
                        baseObject.EVEdebug(command2, null);
                        client.RunCommand(command2);
                        break;
                    case 2:
                        baseObject.EVEdebug(command3, null);
                        client.RunCommand(command3);
                        break;
                    case 3:
                        baseObject.EVEdebug(command4, null);
                        client.RunCommand(command4);
                        break;
                }

                baseObject.EVEdebug("Command complete", null);
            }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }


        }

    }

}
