/*
 * Turns changes of a widget's main component into shell commands run over SSH. configure
 * subscribes to the component's Change event, so mainComponent must already be set, and ip, login,
 * password, the two commands and baseObject must be filled in before a change fires. Each change
 * opens a new SSH connection and runs commandOn or commandOff according to the component's boolean
 * value.
 */
using Logic.Components.EVE;
using Renci.SshNet;

namespace CEC_Plugin
{
   public class switchFunction : Logic.Components.WidgetBase
    {
        public CEC_Base baseObject;
        private Logic.Components.EVE.EVEParameter component;

        private string CECCommand = "";
        public string commandOn = "";
        public string commandOff = "";
        public string ip = "";
        public string login = "";
        public string password = "";

        public void configure()
        {
            if (mainComponent != null)
            {
                mainComponent.Change += Component_Change;
            }
        }
        private void Component_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
         
            // Offers password authentication and key authentication with an empty key list, built
            // anew on every change.
            var connectionInfo = new ConnectionInfo(ip, login, new AuthenticationMethod[]
            {   // Password based auth
                new PasswordAuthenticationMethod(login, password),

                // Key Based Auth
                new PrivateKeyAuthenticationMethod(login, new PrivateKeyFile[]
                {
                        })
                    });


            // The using block disposes the client after the command, so every change needs a full
            // new connect.
            using (var client = new SshClient(connectionInfo))
            {
                client.Connect();
                int on = mainComponent.getValueAsInt();
                // A true value runs commandOn and false runs commandOff; each command is logged
                // through baseObject before it runs.
                if (mainComponent.getValueAsBoolean())
                {
                    baseObject.EVEdebug(commandOn);
                    client.RunCommand(commandOn);
                }
                else
                {
                    baseObject.EVEdebug(commandOff);
                    client.RunCommand(commandOff);
                }


            baseObject.EVEdebug("Command complete");

            }

        }
    }
}
