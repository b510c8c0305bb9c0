/*
 * Connects a climate widget to an air-conditioning gateway that speaks a line-based text protocol
 * over telnet. configure starts an endless worker thread, queues an ID query and GET queries for
 * on/off, mode, setpoint, fan speed and ambient temperature, hooks the clima widgets' change
 * events, and starts a 30-second timer that queues "ID". Change handlers turn widget values into
 * "SET,1:..." commands on the shared queue. The worker sends queued commands one at a time, reads
 * any further output, and parseFeedback maps "ID:" and "CHN,1:" lines back onto the info fields
 * and clima widgets. ip, connected and clima must be assigned before configure runs.
 */
using System;
using Logic.Components.EVE;
using IntesisWiFi_Plugin;
using GarvoTix;
using System.Threading;
using MinimalisticTelnet;
using System.Collections.Concurrent;

namespace IntesisWiFi
{
  public class widgetFunction
  {
    public EVEInfo mainComponent;
    public EVEParameter source; // instanza dell'oggetto EVEParameter

    public IntesisWiFi_Base baseObject;
    public String ip;
    public String devicemac;
    public String port;
    public String password;
    /// <summary>
    /// model through error receive the seven comma-separated fields of an ID reply, in declaration
    /// order; any left null is skipped.
    /// </summary>
    public EVEInfo model;
    public EVEInfo mac;
    public EVEInfo ipfeedback;
    public EVEInfo protocol;
    public EVEInfo version;
    public EVEInfo rssi;
    public EVEInfo error;
    /// <summary>
    /// Set to "true" once a TelnetConnection is constructed and to "false" when construction
    /// throws.
    /// </summary>
    public EVESwitch connected;

    //QUEUE
    ConcurrentQueue<String> commands = new ConcurrentQueue<string>();

    //PING
    System.Timers.Timer ping = new System.Timers.Timer(30*1000); // ogni 30 secondi
    //------------------

    //associazione oggetti esterni
    public Clima.widgetFunction clima;

    /// <summary>
    /// Assigned only in tryConnect and left null after a failed connect; sendCommand then
    /// reconnects instead of writing.
    /// </summary>
    TelnetConnection tc;

    //------------EVENTI------------------
    public void configure()
    {
      try
      {
        // The worker calls tryConnect itself, so configure returns without waiting for the
        // connection.
        Thread t = new Thread(WorkThreadFunction);
        t.Start();

        // The queue is FIFO, so these queries go out in this order ahead of anything queued later.
        commands.Enqueue("ID");
        commands.Enqueue("GET,1:ONOFF");
        commands.Enqueue("GET,1:MODE");
        commands.Enqueue("GET,1:SETPTEMP");
        commands.Enqueue("GET,1:FANSP");
        commands.Enqueue("GET,1:AMBTEMP");

        clima.onoff.Change += new GarvoTix.Component.ChangingHandler(Onoffstatus_Change);
        clima.thermostat.Change += new GarvoTix.Component.ChangingHandler(Thermostat_Change);
        clima.mode.Change += new GarvoTix.Component.ChangingHandler(Mode_Change);
        clima.fanspeed.Change += new GarvoTix.Component.ChangingHandler(Fanspeed_Change);
        clima.vvanepos.Change += new GarvoTix.Component.ChangingHandler(Vvanepos_Change);
        clima.hvanepos.Change += new GarvoTix.Component.ChangingHandler(Hvanepos_Change);

        // Elapsed runs on a thread-pool thread; ConcurrentQueue lets it enqueue while the worker
        // dequeues.
        ping.Elapsed += Ping_Elapsed;
        ping.Start();

      }
      catch
      {
        Console.WriteLine("Errore in configurazione");
      }
    }

    private void Ping_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      commands.Enqueue("ID");
    }

    /// <summary>
    /// Acts only on write-type changes. 0 maps to AUTO, 1 to 9 pass through, 10 maps to SWING, and
    /// any other value queues nothing; for example 10 queues "SET,1:VANELR,SWING".
    /// </summary>
    private void Hvanepos_Change(object sender, ComponentChangeEventArgs ca)
    {
      if (ca._msg.changeType == Component.eChangeType.write)
      {
        int pos = clima.hvanepos.getValueAsInt();
        if (pos == 0)
          commands.Enqueue("SET,1:VANELR,AUTO");
        if (pos == 1)
          commands.Enqueue("SET,1:VANELR,1");
        if (pos == 2)
          commands.Enqueue("SET,1:VANELR,2");
        if (pos == 3)
          commands.Enqueue("SET,1:VANELR,3");
        if (pos == 4)
          commands.Enqueue("SET,1:VANELR,4");
        if (pos == 5)
          commands.Enqueue("SET,1:VANELR,5");
        if (pos == 6)
          commands.Enqueue("SET,1:VANELR,6");
        if (pos == 7)
          commands.Enqueue("SET,1:VANELR,7");
        if (pos == 8)
          commands.Enqueue("SET,1:VANELR,8");
        if (pos == 9)
          commands.Enqueue("SET,1:VANELR,9");
        if (pos == 10)
          commands.Enqueue("SET,1:VANELR,SWING");
      }
    }

    /// <summary>
    /// Same mapping as the horizontal vane but for VANEUD: 0 is AUTO, 1 to 9 pass through, 10 is
    /// SWING, others are ignored.
    /// </summary>
    private void Vvanepos_Change(object sender, ComponentChangeEventArgs ca)
    {
      if (ca._msg.changeType == Component.eChangeType.write)
      {
        int pos = clima.vvanepos.getValueAsInt();
        if (pos == 0)
          commands.Enqueue("SET,1:VANEUD,AUTO");
        if (pos == 1)
          commands.Enqueue("SET,1:VANEUD,1");
        if (pos == 2)
          commands.Enqueue("SET,1:VANEUD,2");
        if (pos == 3)
          commands.Enqueue("SET,1:VANEUD,3");
        if (pos == 4)
          commands.Enqueue("SET,1:VANEUD,4");
        if (pos == 5)
          commands.Enqueue("SET,1:VANEUD,5");
        if (pos == 6)
          commands.Enqueue("SET,1:VANEUD,6");
        if (pos == 7)
          commands.Enqueue("SET,1:VANEUD,7");
        if (pos == 8)
          commands.Enqueue("SET,1:VANEUD,8");
        if (pos == 9)
          commands.Enqueue("SET,1:VANEUD,9");
        if (pos == 10)
          commands.Enqueue("SET,1:VANEUD,SWING");
      }
    }

    /// <summary>
    /// 0 maps to AUTO and 1 to 9 pass through; there is no SWING value, and anything else queues
    /// nothing.
    /// </summary>
    private void Fanspeed_Change(object sender, ComponentChangeEventArgs ca)
    {
      if (ca._msg.changeType == Component.eChangeType.write)
      {
        int speed = clima.fanspeed.getValueAsInt();
        if (speed == 0)
          commands.Enqueue("SET,1:FANSP,AUTO");
        if (speed == 1)
          commands.Enqueue("SET,1:FANSP,1");
        if (speed == 2)
          commands.Enqueue("SET,1:FANSP,2");
        if (speed == 3)
          commands.Enqueue("SET,1:FANSP,3");
        if (speed == 4)
          commands.Enqueue("SET,1:FANSP,4");
        if (speed == 5)
          commands.Enqueue("SET,1:FANSP,5");
        if (speed == 6)
          commands.Enqueue("SET,1:FANSP,6");
        if (speed == 7)
          commands.Enqueue("SET,1:FANSP,7");
        if (speed == 8)
          commands.Enqueue("SET,1:FANSP,8");
        if (speed == 9)
          commands.Enqueue("SET,1:FANSP,9");
      }
    }

    /// <summary>
    /// 0 AUTO, 1 HEAT, 2 DRY, 3 FAN, 4 COOL; parseFeedback applies the same table in reverse for
    /// CHN MODE lines.
    /// </summary>
    private void Mode_Change(object sender, ComponentChangeEventArgs ca)
    {
      if (ca._msg.changeType == Component.eChangeType.write)
      {
        int mode = clima.mode.getValueAsInt();
        if (mode == 0)
          commands.Enqueue("SET,1:MODE,AUTO");
        if (mode == 1)
          commands.Enqueue("SET,1:MODE,HEAT");
        if (mode == 2)
          commands.Enqueue("SET,1:MODE,DRY");
        if (mode == 3)
          commands.Enqueue("SET,1:MODE,FAN");
        if (mode == 4)
          commands.Enqueue("SET,1:MODE,COOL");
      }

    }

    private void Thermostat_Change(object sender, ComponentChangeEventArgs ca)
    {
      if (ca._msg.changeType == Component.eChangeType.write)
      {
        int v = clima.thermostat.getValueAsInt();
        // The gateway works in tenths of a degree, so a setpoint of 22 is sent as
        // "SET,1:SETPTEMP,220"; getValueAsInt yields whole degrees only.
        v *= 10;
        commands.Enqueue("SET,1:SETPTEMP," + v);
      }

    }

    /// <summary>
    /// Runs forever on the thread started by configure and is the only caller of sendCommand and
    /// read.
    /// </summary>
    public void WorkThreadFunction()
    {
      tryConnect();

      while (true)
      {
        if (commands.Count > 0)
        {
          string cmd;
          // Peeking instead of dequeuing keeps a command at the head if sendCommand throws, so it
          // is retried after tryConnect.
          commands.TryPeek(out cmd);

          try
          {
            String reply = sendCommand(cmd);
            // Removed only after sendCommand returns, then its reply is parsed.
            commands.TryDequeue(out cmd);
            parseFeedback(reply);
          }
          catch (Exception)
          {
            tryConnect();
          }
        }
        // Picks up output the gateway sends without being asked, such as CHN change notices, even
        // when the queue is empty.
        parseFeedback(read());
        // The 100 ms pause bounds the loop to roughly ten commands per second.
        Thread.Sleep(100);
      }
    }

    //GESTIONE PARAMETRI
    private void Onoffstatus_Change(object sender, ComponentChangeEventArgs ca)
    {
      // Unlike the other handlers this does not check the change type, so any change to onoff
      // queues an ON or OFF command.
      if (clima.onoff.getValueAsBoolean())
      {
        //power on
        commands.Enqueue("SET,1:ONOFF,ON");
      }
      else
      {
        //power off
        commands.Enqueue("SET,1:ONOFF,OFF");
      }
    }

    /// <summary>
    /// Splits a reply on '\n', skips empty lines, and splits each line on ':' so cmd[0] names the
    /// message and cmd[1] carries its payload. An exception on any line ends processing of the
    /// remaining lines.
    /// </summary>
    private void parseFeedback(string answerComplete)
    {
      try
      {
        if (answerComplete == null) return;
        if (answerComplete == "") return;

        Console.WriteLine("IP: " + ip + " " + answerComplete);
        string[] lines;


        lines = answerComplete.Split('\n');
        foreach (string aus in lines)
        {
          if (aus == "")
          {
            continue;
          }
          var cmd = aus.Split(':');
          switch (cmd[0])
          {
            case "ID":
              // The payload's last character is dropped before splitting on ','. A reply with
              // fewer than seven fields throws an IndexOutOfRangeException here, which the outer
              // catch logs.
              string ausID = cmd[1].Substring(0, cmd[1].Length - 1);
              var tkID = ausID.Split(',');
              if (model != null) model.updateValue(tkID[0], true);
              if (mac != null) mac.updateValue(tkID[1], true);
              if (ipfeedback != null) ipfeedback.updateValue(tkID[2], true);
              if (protocol != null) protocol.updateValue(tkID[3], true);
              if (version != null) version.updateValue(tkID[4], true);
              if (rssi != null) rssi.updateValue(tkID[5], true);
              if (error != null) error.updateValue(tkID[6], true);
              break;

            // For a line such as "CHN,1:SETPTEMP,215" plus one trailing character, tk becomes
            // ["SETPTEMP","215"] and the thermostat is set to "21".
            case "CHN,1":

              string ausCHN = cmd[1].Substring(0, cmd[1].Length - 1);
              var tk = ausCHN.Split(',');
              switch (tk[0])
              {
                case "ONOFF":
                  // Any value other than "OFF" counts as on.
                  if (tk[1] == "OFF")
                    clima.onoff.updateValue("FALSE", true);
                  else
                    clima.onoff.updateValue("TRUE", true);
                  break;

                case "MODE":
                  if (tk[1] == "AUTO") clima.mode.updateValue("0", true);
                  if (tk[1] == "HEAT") clima.mode.updateValue("1", true);
                  if (tk[1] == "DRY") clima.mode.updateValue("2", true);
                  if (tk[1] == "FAN") clima.mode.updateValue("3", true);
                  if (tk[1] == "COOL") clima.mode.updateValue("4", true);
                  break;

                case "FANSP":
                  if (tk[1] == "AUTO") clima.fanspeed.updateValue("0", true);
                  if (tk[1] == "1") clima.fanspeed.updateValue("1", true);
                  if (tk[1] == "2") clima.fanspeed.updateValue("2", true);
                  if (tk[1] == "3") clima.fanspeed.updateValue("3", true);
                  if (tk[1] == "4") clima.fanspeed.updateValue("4", true);
                  if (tk[1] == "5") clima.fanspeed.updateValue("5", true);
                  if (tk[1] == "6") clima.fanspeed.updateValue("6", true);
                  if (tk[1] == "7") clima.fanspeed.updateValue("7", true);
                  if (tk[1] == "8") clima.fanspeed.updateValue("8", true);
                  if (tk[1] == "9") clima.fanspeed.updateValue("9", true);
                  break;

                case "SETPTEMP":
                    // Integer division truncates tenths, so 215 becomes 21 and -5 becomes 0; a
                    // non-numeric value throws and is logged.
                    clima.thermostat.updateValue((Convert.ToInt32(tk[1]) / 10).ToString(), true);
                  break;

                case "AMBTEMP":
                  clima.temperature.updateValue((Convert.ToInt32(tk[1]) / 10).ToString(), true);
                  break;

                case "VANEUD":
                  if (tk[1] == "AUTO") clima.vvanepos.updateValue("0", true);
                  if (tk[1] == "1") clima.vvanepos.updateValue("1", true);
                  if (tk[1] == "2") clima.vvanepos.updateValue("2", true);
                  if (tk[1] == "3") clima.vvanepos.updateValue("3", true);
                  if (tk[1] == "4") clima.vvanepos.updateValue("4", true);
                  if (tk[1] == "5") clima.vvanepos.updateValue("5", true);
                  if (tk[1] == "6") clima.vvanepos.updateValue("6", true);
                  if (tk[1] == "7") clima.vvanepos.updateValue("7", true);
                  if (tk[1] == "8") clima.vvanepos.updateValue("8", true);
                  if (tk[1] == "9") clima.vvanepos.updateValue("9", true);
                  if (tk[1] == "SWING") clima.vvanepos.updateValue("10", true);
                  break;

                case "VANELR":
                  if (tk[1] == "AUTO") clima.hvanepos.updateValue("0", true);
                  if (tk[1] == "1") clima.hvanepos.updateValue("1", true);
                  if (tk[1] == "2") clima.hvanepos.updateValue("2", true);
                  if (tk[1] == "3") clima.hvanepos.updateValue("3", true);
                  if (tk[1] == "4") clima.hvanepos.updateValue("4", true);
                  if (tk[1] == "5") clima.hvanepos.updateValue("5", true);
                  if (tk[1] == "6") clima.hvanepos.updateValue("6", true);
                  if (tk[1] == "7") clima.hvanepos.updateValue("7", true);
                  if (tk[1] == "8") clima.hvanepos.updateValue("8", true);
                  if (tk[1] == "9") clima.hvanepos.updateValue("9", true);
                  if (tk[1] == "SWING") clima.hvanepos.updateValue("10", true);
                  break;
              }
              break;
          }
        }
      }
      catch (Exception cmd)
      {
        Console.WriteLine(cmd.Message);
        Console.WriteLine(cmd.StackTrace);
      }
    }

    /// <summary>
    /// Writes the command line and returns the result of a single Read, which may also hold
    /// unrelated lines; parseFeedback handles all of them. On failure it logs, reconnects and
    /// throws, which makes the worker keep the command queued. When tc is null it reconnects and
    /// returns "" without throwing.
    /// </summary>
    public string sendCommand(string command)
    {
      try
      {
        if (tc != null)
        {
          tc.WriteLine(command);
          string resp = tc.Read();
          return resp;
        }
        else
        {
          tryConnect();
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        tryConnect();
        throw new Exception("Send command failed");
      }
      return "";
    }

    /// <summary>
    /// Read failures are logged and trigger a reconnect; "" is returned so parseFeedback ignores
    /// the result.
    /// </summary>
    public string read()
    {
      try
      {
        var r = tc.Read();
        return r;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        tryConnect();
        return "";
      }
    }

    void tryConnect()
    {
      try
      {
        // "host:port" overrides the port. With no colon, or a colon at index 0, the customData
        // port is used, or 3310 when it is empty.
        if (ip.IndexOf(":") > 0)
        {
          string[] data = ip.Split(':');
          // Only the first two ':'-separated parts are used; a non-numeric port throws and is
          // handled like a failed connection.
          tc = new TelnetConnection(data[0], Convert.ToInt32(data[1]));

          // connected turns true as soon as the constructor returns, before any command has been
          // exchanged.
          connected.updateValue("true", true);
        }
        else
        {
          tc = new TelnetConnection(ip, string.IsNullOrEmpty(port) ? 3310 : Convert.ToInt32(port));
          connected.updateValue("true", true);
        }
      }
      catch (Exception)
      {
        // Clearing tc makes the next sendCommand reconnect instead of writing to the failed
        // connection.
        connected.updateValue("false", true);
        tc = null;
      }
    }

  }
}
