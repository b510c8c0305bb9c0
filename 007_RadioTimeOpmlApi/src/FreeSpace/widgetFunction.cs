/*
 * Publishes the free space of the first drive from DriveInfo.GetDrives to its EVEInfo component.
 * It sends a value once when configure runs and again every 60000 ms from the timer. The byte
 * count is divided by 1024, so the value is in kilobytes.
 */
using System;
using System.Timers;
using System.IO;
using GarvoTix;
using Logic.Components.EVE;

namespace FreeSpace
{
  public class widgetFunction
  {
      public int updateTime = -1;
      public EVEInfo mainComponent;
      public FreeSpace_Plugin.FreeSpace_Base baseObject;

      System.Timers.Timer refresh= new System.Timers.Timer(60000);
      public void configure()
      {
        refresh.Elapsed +=refresh_Elapsed;
        refresh.Start();
        // The direct call publishes a value at once instead of waiting for the first 60-second
        // tick.
        refresh_Elapsed();
      }

     void refresh_Elapsed(Object sender=null, ElapsedEventArgs e = null)
     {
      Console.WriteLine("dimensioni");
      DriveInfo[] drives = DriveInfo.GetDrives();
      Console.WriteLine(drives[0].AvailableFreeSpace.ToString() );
      ((Component)mainComponent).updateValue((drives[0].AvailableFreeSpace/1024).ToString(), true);
     }

  }
}
