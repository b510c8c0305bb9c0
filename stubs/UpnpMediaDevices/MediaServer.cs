// Stand-in for a UPnP AV MediaServer: ContentDirectory Browse (BrowseDirectChildren and
// BrowseMetadata, StartingIndex/RequestedCount honoured) over a content tree given by the caller
// (AddContainer/AddItem) or read from a folder (AddFolder: sub-folders become containers, files
// become items). Results are DIDL-Lite documents. It announces itself over SSDP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using Mono.Upnp;

namespace UpnpMediaDevices
{
    public class MediaServer : IDisposable
    {
        class Entry
        {
            public string Id, ParentId, Title, Class, Url = "", Artist = "", Album = "", Genre = "", Duration = "", AlbumArt = "";
            public bool IsContainer;
        }

        public string Udn { get; private set; }
        public string FriendlyName { get; private set; }
        public int Port { get; private set; }

        readonly object sync = new object();
        readonly List<Entry> entries = new List<Entry>();
        Server server;
        UpnpServiceBuilder.SearchWatcher searches;

        public MediaServer(string friendlyName, string udn = null)
        {
            FriendlyName = friendlyName;
            Udn = udn ?? "uuid:" + Guid.NewGuid();
            entries.Add(new Entry { Id = "0", ParentId = "-1", Title = "Root", IsContainer = true, Class = "object.container" });
        }

        public void AddContainer(string id, string parentId, string title)
        {
            lock (sync)
                entries.Add(new Entry { Id = id, ParentId = parentId, Title = title, IsContainer = true, Class = "object.container.storageFolder" });
        }

        public void AddItem(string id, string parentId, string title, string upnpClass, string url,
            string artist = "", string album = "", string genre = "", string duration = "", string albumArt = "")
        {
            lock (sync)
                entries.Add(new Entry { Id = id, ParentId = parentId, Title = title, Class = upnpClass, Url = url, Artist = artist, Album = album, Genre = genre, Duration = duration, AlbumArt = albumArt });
        }

        /// <summary>Adds a folder under parentId: sub-folders as containers, files as items.</summary>
        public void AddFolder(string path, string parentId = "0")
        {
            foreach (string dir in Directory.GetDirectories(path))
            {
                string id = parentId + "/" + Path.GetFileName(dir);
                AddContainer(id, parentId, Path.GetFileName(dir));
                AddFolder(dir, id);
            }
            foreach (string file in Directory.GetFiles(path))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                string cls = ext == ".mp3" || ext == ".flac" || ext == ".ogg" || ext == ".wav" ? "object.item.audioItem.musicTrack"
                    : ext == ".jpg" || ext == ".png" ? "object.item.imageItem.photo"
                    : ext == ".mp4" || ext == ".mkv" ? "object.item.videoItem" : "object.item";
                AddItem(parentId + "/" + Path.GetFileName(file), parentId, Path.GetFileNameWithoutExtension(file), cls,
                    new System.Uri(Path.GetFullPath(file)).AbsoluteUri, "", Path.GetFileName(path));
            }
        }

        public void Start(int port = 0)
        {
            Port = port > 0 ? port : UpnpServiceBuilder.FreePort();

            UpnpServiceBuilder contentDirectory = new UpnpServiceBuilder(false);
            contentDirectory.Action("Browse", Browse,
                "in:ObjectID:A_ARG_TYPE_ObjectID", "in:BrowseFlag:A_ARG_TYPE_BrowseFlag", "in:Filter:A_ARG_TYPE_Filter",
                "in:StartingIndex:A_ARG_TYPE_Index", "in:RequestedCount:A_ARG_TYPE_Count", "in:SortCriteria:A_ARG_TYPE_SortCriteria",
                "out:Result:A_ARG_TYPE_Result", "out:NumberReturned:A_ARG_TYPE_Count", "out:TotalMatches:A_ARG_TYPE_Count",
                "out:UpdateID:A_ARG_TYPE_UpdateID");

            Root root = new Root(new DeviceType("schemas-upnp-org", "MediaServer", new Version(1, 0)), Udn, FriendlyName, "UPnP stand-in", "Media server stand-in",
                new DeviceOptions { Services = new Service[] { contentDirectory.Build("ContentDirectory", "urn:upnp-org:serviceId:ContentDirectory") } });
            server = new Server(root, new System.Uri("http://127.0.0.1:" + Port + "/"));
            searches = new UpnpServiceBuilder.SearchWatcher();
            server.Start();
        }

        public void Dispose()
        {
            if (server != null)
            {
                searches.WaitQuiet();
                server.Stop();
                server.Dispose();
                server = null;
                searches.Dispose();
            }
        }

        IDictionary<string, string> Browse(IDictionary<string, string> a)
        {
            string objectId = UpnpServiceBuilder.Get(a, "ObjectID");
            string flag = UpnpServiceBuilder.Get(a, "BrowseFlag");
            int start, count;
            int.TryParse(UpnpServiceBuilder.Get(a, "StartingIndex"), out start);
            int.TryParse(UpnpServiceBuilder.Get(a, "RequestedCount"), out count);
            Console.WriteLine(FriendlyName + ": Browse " + objectId + " " + flag);

            List<Entry> found = new List<Entry>();
            int total;
            lock (sync)
            {
                if (flag == "BrowseMetadata")
                {
                    found.AddRange(entries.FindAll(e => e.Id == objectId));
                    total = found.Count;
                }
                else
                {
                    List<Entry> children = entries.FindAll(e => e.ParentId == objectId);
                    total = children.Count;
                    for (int i = start; i < children.Count && (count == 0 || found.Count < count); i++)
                        found.Add(children[i]);
                }
            }

            StringBuilder didl = new StringBuilder("<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\">");
            foreach (Entry e in found)
            {
                string tag = e.IsContainer ? "container" : "item";
                didl.Append("<" + tag + " id=\"" + Esc(e.Id) + "\" parentID=\"" + Esc(e.ParentId) + "\" restricted=\"1\">");
                didl.Append("<dc:title>" + Esc(e.Title) + "</dc:title>");
                didl.Append("<upnp:class>" + Esc(e.Class) + "</upnp:class>");
                if (e.Artist != "") didl.Append("<upnp:artist>" + Esc(e.Artist) + "</upnp:artist><dc:creator>" + Esc(e.Artist) + "</dc:creator>");
                if (e.Album != "") didl.Append("<upnp:album>" + Esc(e.Album) + "</upnp:album>");
                if (e.Genre != "") didl.Append("<upnp:genre>" + Esc(e.Genre) + "</upnp:genre>");
                if (e.AlbumArt != "") didl.Append("<upnp:albumArtURI>" + Esc(e.AlbumArt) + "</upnp:albumArtURI>");
                if (!e.IsContainer)
                    didl.Append("<res protocolInfo=\"http-get:*:*:*\"" + (e.Duration != "" ? " duration=\"" + Esc(e.Duration) + "\"" : "") + ">" + Esc(e.Url) + "</res>");
                didl.Append("</" + tag + ">");
            }
            didl.Append("</DIDL-Lite>");

            return new Dictionary<string, string> {
                { "Result", didl.ToString() },
                { "NumberReturned", found.Count.ToString(CultureInfo.InvariantCulture) },
                { "TotalMatches", total.ToString(CultureInfo.InvariantCulture) },
                { "UpdateID", "1" } };
        }

        static string Esc(string s)
        {
            return SecurityElement.Escape(s ?? "");
        }
    }
}
