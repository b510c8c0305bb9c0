/*
 * Holds an email account's SMTP server, credentials, port and SSL flag, with a link back to its
 * base object; Dispose and configure do nothing.
 */
using System;
using Logic.Components;
using EmailAccount_Plugin;
using GarvoTix;

namespace EmailAccount
{
	public class widgetFunction : IDisposable
	{
        public EmailAccount_Base baseObject;
        public String SMTP;
        public String Username;
        public String Password;
        public String Port;
        public Boolean SSL = false;

		public void Dispose()
		{
            
		}

        public void configure()
        {

        }
    }
}
