/*
 * Routes messages using a text table in texts: entries are separated by carriage returns and words
 * by single spaces. updateInfo replaces the table with the root's val attribute and remembers the
 * raw info. newMessage looks for the incoming text inside each entry, and when the rest of the
 * entry starts with OUT, it sends the next word to that output. updateValue matches the first word
 * instead and sends the value's third word to the output numbered by the entry's third word.
 */
using System;
using System.Linq;
using System.Xml;
using GarvoTix;

namespace Logic.Components
{
    public class MessageLab : GarvoTix.Component
    {
        private string texts = "";

        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "MessageLab";
            name = "MessageLab";
            company = "RENDAVO";
            version = "1.0";
            data = "22/12/2012";
            return base.init(p);
        }
        public override int start()
        {
            Console.WriteLine("MessageLab Start");
            return 0;
        }
        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null)
        {

            string newVal = newValue.ToString().ToUpper();
            string[] l1 = System.Text.RegularExpressions.Regex.Split(newValue.ToString(), " ");
            string[] msglist = System.Text.RegularExpressions.Regex.Split(texts, "\r");
            foreach (string entryLine in (msglist.ToList()))
            {

                string[] l2 = System.Text.RegularExpressions.Regex.Split(entryLine.ToString(), " ");
                // First words are compared without case and the search stops at the first match;
                // value "lamp x 3" with entry "LAMP y 2" sends "3" to OUT2.
                if (l2[0].ToString().ToUpper() == l1[0].ToString().ToUpper())
                {

                    // Both the entry and the value need a numeric third word; otherwise an
                    // exception leaves this method.
                    int out1 = Convert.ToInt16(l2[2]);
                    int in1 = Convert.ToInt16(l1[2]);
                    GarvoTix.Connector con = searchOutputByName("OUT" + out1.ToString());
                    
                    if (con != null)
                        con.sendMessage(in1.ToString());
                    break;
                }
            }
   
        }
        public override string updateInfo(string newInfo)
        {
            if (newInfo != null)
            {
                lastInfoReceived = newInfo;
                XmlDocument XMLdoc = new XmlDocument();
                try
                {
                    XMLdoc.LoadXml(string.Format(newInfo));

                   
                    foreach (XmlElement node in XMLdoc.ChildNodes)
                    {
                        texts = node.GetAttribute("val");

                    }
                }
                catch (Exception err)
                {
                    Console.Write(err.Message);
                }


            }
            return "";
        }
        public override void newMessage(string s, Connector con, long msDelay = 0)
        {
            string[] msglist = System.Text.RegularExpressions.Regex.Split(texts, "\r");
            foreach (string entryLine in msglist)
            {
                
                // A line matches when it contains s anywhere, and every matching line is handled,
                // since there is no break here.
                int index = entryLine.IndexOf(s);
                if (index >= 0)
                {
                    // The rest is taken from s.Length+1 characters into the line, expecting the
                    // line to begin with s and one separator; s "BTN1" in "BTN1 OUT3 ON" gives
                    // "OUT3 ON", so "ON" goes to OUT3.
                    string newMsg = entryLine.Substring(s.Length + 1, entryLine.Length - s.Length - 1);
                    if (newMsg.Substring(0, 3) == "OUT")
                    {
                        string[] l2 = System.Text.RegularExpressions.Regex.Split(newMsg, " ");

                        GarvoTix.Connector con1 = searchOutputByName(l2[0]);
                        if (con1 != null)
                            con1.sendMessage(l2[1]);
                    }
                }
            }
        }

    }
}
