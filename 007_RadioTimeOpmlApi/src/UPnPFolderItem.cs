/*
 * Turns a JSON array of folder records into UPnPFolderItem objects, each with a name, id, parent
 * id, item kind and optional media details. GetFolderItems parses the outer array and keeps only
 * records that carry all five required keys. It then parses each record's folder_data string as a
 * second JSON document and builds a UPnPItemModel when all seven media keys are present. Records
 * whose media data is empty or incomplete still produce an item, with FoldersInfo left null.
 */
using System;
using System.Collections.Generic;

public class UPnPFolderItem
{
    private string _name = "";
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    private string _id = "";
    public string Id
    {
        get { return _id; }
        set { _id = value; }
    }

    private string _parent_id = "";
    public string Parent_id
    {
        get { return _parent_id; }
        set { _parent_id = value; }
    }

    /// <summary>
    /// Stays null for entries whose folder_data was empty, did not parse to an object, or lacked a
    /// media key.
    /// </summary>
    private UPnPItemModel _foldersInfo = null;
    public UPnPItemModel FoldersInfo
    {
        get { return _foldersInfo; }
        set { _foldersInfo = value; }
    }

    EUPnPItemType _itemType = EUPnPItemType.Unknown;
    /// <summary>
    /// Read-only: the kind given to the constructor cannot be changed later, while the other
    /// properties have setters.
    /// </summary>
    public EUPnPItemType Type
    {
        get
        {
            return _itemType;
        }
    }

    public UPnPFolderItem(string name, string id, string parent_id, EUPnPItemType itemType, UPnPItemModel foldersInfo)
    {
        _name = name;
        _id = id;
        _foldersInfo = foldersInfo;
        _parent_id = parent_id;
        _itemType = itemType;
       
    }

    /// <summary>
    /// Returns an empty list, not null, when the text does not parse to a JSON array. The foreach
    /// casts each element to a dictionary, so an element that is not a JSON object makes that cast
    /// throw.
    /// </summary>
    public static List<UPnPFolderItem> GetFolderItems(string json)
    {
        List<UPnPFolderItem> fList = new List<UPnPFolderItem>();
        List<object> folders = fastJSON.JSON.Parse(json) as List<object>;
        if (folders != null)
        {
            foreach (Dictionary<string, object> folder_item in folders)
            {
                // A record missing any of these five keys is skipped without notice; extra keys
                // are ignored.
                if (folder_item.ContainsKey("name") && folder_item.ContainsKey("id") && folder_item.ContainsKey("parent_id") && folder_item.ContainsKey("folder_data") && folder_item.ContainsKey("item_type"))
                {
                    UPnPItemModel item = null;
                    EUPnPItemType itemType = EUPnPItemType.Unknown;
                    // Lower-cased before matching, so "Folder" and "FOLDER" both give Folder; any
                    // other text, such as "container", gives Unknown.
                    switch(folder_item["item_type"].ToString().ToLower())
                    {
                        case "folder":
                            itemType = EUPnPItemType.Folder;
                            break;
                        case "item":itemType = EUPnPItemType.Item;
                            break;
                        default: itemType = EUPnPItemType.Unknown; break;
                    }

                    // folder_data holds JSON as a string, so it is parsed a second time; an empty
                    // string skips that parse and leaves item null.
                    if (!string.IsNullOrEmpty(folder_item["folder_data"].ToString()))
                    {
                        Dictionary<string, object> folder_item_data = fastJSON.JSON.Parse(folder_item["folder_data"].ToString()) as Dictionary<string, object>;
                        if (folder_item_data != null)
                        {
                            if (folder_item_data.ContainsKey("item_folder_type") && folder_item_data.ContainsKey("artist") && folder_item_data.ContainsKey("genre") && folder_item_data.ContainsKey("album") && folder_item_data.ContainsKey("duration") && folder_item_data.ContainsKey("item_uri") && folder_item_data.ContainsKey("album_art_uri"))
                            {
                                // The model's title comes from the outer record's name, and its
                                // description is always empty.
                                string name = folder_item["name"].ToString();
                                string description = "";
                                string artist = folder_item_data["artist"].ToString(); ;
                                string genre = folder_item_data["genre"].ToString(); ;
                                string album = folder_item_data["album"].ToString(); ;
                                string duration = folder_item_data["duration"].ToString(); ;
                                string item_uri = folder_item_data["item_uri"].ToString(); ;
                                string album_art_uri = folder_item_data["album_art_uri"].ToString(); ;

                                EUPnPItemFolderType itemFoldertype = EUPnPItemFolderType.Other;
                                // Matched case-insensitively like item_type: "Video" gives Video,
                                // and anything outside audio, image and video gives Other.
                                switch(folder_item_data["item_folder_type"].ToString().ToLower())
                                {
                                    case "audio":itemFoldertype = EUPnPItemFolderType.Audio;
                                        break;
                                    case "image": itemFoldertype = EUPnPItemFolderType.Image;
                                        break;
                                    case "video": itemFoldertype = EUPnPItemFolderType.Video;
                                        break;
                                    default: itemFoldertype = EUPnPItemFolderType.Other; break;
                                }

                                item = new UPnPItemModel(name, description, artist, genre, album, duration, item_uri, album_art_uri, itemFoldertype);
                            }
                        }
                    }

                    // Added whether or not item was built, so the list keeps one entry per record
                    // that passed the five-key check, in array order.
                    fList.Add(new UPnPFolderItem(folder_item["name"].ToString(), folder_item["id"].ToString(), folder_item["parent_id"].ToString(), itemType, item));
                }
            }
        }
       
        return fList;
    }

}
