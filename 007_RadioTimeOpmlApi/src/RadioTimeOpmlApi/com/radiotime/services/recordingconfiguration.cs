namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class RecordingConfiguration : WebServiceObject
	{

		private int recorderIdField;

		private int userIdField;

		private string trackPlaylistField;

		private RecordingTrack[] trackRulesField;

		private string nameFormatField;

		private string nameDelimiterField;

		private int cushionBeforeField;

		private int cushionAfterField;

		private int preferredQualityField;

		private RecordingFormatType preferredFormatField;

		private TagLabelType tagTitleField;

		private TagLabelType tagArtistField;

		private TagLabelType tagAlbumField;

		private string tagGenreField;

		private string savePathField;

		private string fileNameField;

		private string titleField;

		private string albumField;

		private string artistField;

		private string genreField;

		private RecordingSaveCycleType saveCycleField;

		public int RecorderId
		{
			get
			{
				return this.recorderIdField;
			}
			set
			{
				this.recorderIdField = value;
			}
		}

		public int UserId
		{
			get
			{
				return this.userIdField;
			}
			set
			{
				this.userIdField = value;
			}
		}

		public string TrackPlaylist
		{
			get
			{
				return this.trackPlaylistField;
			}
			set
			{
				this.trackPlaylistField = value;
			}
		}

		public RecordingTrack[] TrackRules
		{
			get
			{
				return this.trackRulesField;
			}
			set
			{
				this.trackRulesField = value;
			}
		}

		public string NameFormat
		{
			get
			{
				return this.nameFormatField;
			}
			set
			{
				this.nameFormatField = value;
			}
		}

		public string NameDelimiter
		{
			get
			{
				return this.nameDelimiterField;
			}
			set
			{
				this.nameDelimiterField = value;
			}
		}

		public int CushionBefore
		{
			get
			{
				return this.cushionBeforeField;
			}
			set
			{
				this.cushionBeforeField = value;
			}
		}

		public int CushionAfter
		{
			get
			{
				return this.cushionAfterField;
			}
			set
			{
				this.cushionAfterField = value;
			}
		}

		public int PreferredQuality
		{
			get
			{
				return this.preferredQualityField;
			}
			set
			{
				this.preferredQualityField = value;
			}
		}

		public RecordingFormatType PreferredFormat
		{
			get
			{
				return this.preferredFormatField;
			}
			set
			{
				this.preferredFormatField = value;
			}
		}

		public TagLabelType TagTitle
		{
			get
			{
				return this.tagTitleField;
			}
			set
			{
				this.tagTitleField = value;
			}
		}

		public TagLabelType TagArtist
		{
			get
			{
				return this.tagArtistField;
			}
			set
			{
				this.tagArtistField = value;
			}
		}

		public TagLabelType TagAlbum
		{
			get
			{
				return this.tagAlbumField;
			}
			set
			{
				this.tagAlbumField = value;
			}
		}

		public string TagGenre
		{
			get
			{
				return this.tagGenreField;
			}
			set
			{
				this.tagGenreField = value;
			}
		}

		public string SavePath
		{
			get
			{
				return this.savePathField;
			}
			set
			{
				this.savePathField = value;
			}
		}

		public string FileName
		{
			get
			{
				return this.fileNameField;
			}
			set
			{
				this.fileNameField = value;
			}
		}

		public string Title
		{
			get
			{
				return this.titleField;
			}
			set
			{
				this.titleField = value;
			}
		}

		public string Album
		{
			get
			{
				return this.albumField;
			}
			set
			{
				this.albumField = value;
			}
		}

		public string Artist
		{
			get
			{
				return this.artistField;
			}
			set
			{
				this.artistField = value;
			}
		}

		public string Genre
		{
			get
			{
				return this.genreField;
			}
			set
			{
				this.genreField = value;
			}
		}

		public RecordingSaveCycleType SaveCycle
		{
			get
			{
				return this.saveCycleField;
			}
			set
			{
				this.saveCycleField = value;
			}
		}
	}
}
