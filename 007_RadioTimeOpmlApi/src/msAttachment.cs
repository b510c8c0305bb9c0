/*
 * Describes one attachment with plain properties and can write its content to disk through the
 * Exchange Web Services FileAttachment it may wrap. Content can be carried two ways, as the EWS
 * FileData object or as raw ContentBytes, and Save uses only FileData. Fields have no
 * initializers, so strings are null and numbers and flags are zero or false until set.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

public class msAttachment
{
    private int _size;
    private string _name;
    private string _id;
    private string _contentType;
    private string _contentLocation;
    private string _contentId;
    private string _iconLocation;
    /// <summary>
    /// A plain DateTime with no initializer, so it reads DateTime.MinValue until set.
    /// </summary>
    private DateTime _lastModifiedTime;
    private bool _isInline;
    private bool _isFileAttachment;
    /// <summary>
    /// While this is null, Save does nothing.
    /// </summary>
    private Microsoft.Exchange.WebServices.Data.FileAttachment _fileData = null;
    /// <summary>
    /// Save does not read this, so filling only ContentBytes leaves Save with nothing to write.
    /// </summary>
    private Byte[] _contentBytes = null;

    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            _name = value;
        }
    }

    public string Id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }

    public string ContentType
    {
        get
        {
            return _contentType;
        }
        set
        {
            _contentType = value;
        }
    }

    public string ContentLocation
    {
        get
        {
            return _contentLocation;
        }
        set
        {
            _contentLocation = value;
        }
    }

    public string ContentId
    {
        get
        {
            return _contentId;
        }
        set
        {
            _contentId = value;
        }
    }

    public string IconLocation
    {
        get
        {
            return _iconLocation;
        }
        set
        {
            _iconLocation = value;
        }
    }

    public DateTime LastModifiedTime
    {
        get
        {
            return _lastModifiedTime;
        }
        set
        {
            _lastModifiedTime = value;
        }
    }

    public bool IsInline
    {
        get
        {
            return _isInline;
        }
        set
        {
            _isInline = value;
        }
    }

    public bool IsFileAttachment
    {
        get
        {
            return _isFileAttachment;
        }
        set
        {
            _isFileAttachment = value;
        }
    }

    public Microsoft.Exchange.WebServices.Data.FileAttachment FileData
    {
        get
        {
            return _fileData;
        }
        set
        {
            _fileData = value;
        }
    }
    public byte[] ContentBytes
    {
        get
        {
            return _contentBytes;
        }
        set
        {
            _contentBytes = value;
        }
    }

    /// <summary>
    /// Calls FileAttachment.Load(path), which in the EWS Managed API fetches the attachment content
    /// from the server and writes it to the file at path. When FileData is null, the method returns
    /// without writing anything and without throwing.
    /// </summary>
    public void Save(string path)
    {
        // A failed download or write is passed on to the caller, so it is not taken for a saved
        // file.
        try
        {
            if(_fileData != null)
            {
                _fileData.Load(path);
            }
        }
        catch (Exception)
        {
            throw;
        }

    }
   }
