namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class ProgramListing : WebServiceObject
	{

		private string titleField;

		private string descriptionField;

		private string hostsField;

		private string webUrlField;

		private string logoField;

		private string languageField;

		private double ratingField;

		private int programIdField;

		private string cityField;

		private string stateField;

		private string countryField;

		private bool isFavoriteField;

		private int presetIdField;

		private Genre[] genresField;

		private ProgramAvailability availabilityField;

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

		public string Description
		{
			get
			{
				return this.descriptionField;
			}
			set
			{
				this.descriptionField = value;
			}
		}

		public string Hosts
		{
			get
			{
				return this.hostsField;
			}
			set
			{
				this.hostsField = value;
			}
		}

		public string WebUrl
		{
			get
			{
				return this.webUrlField;
			}
			set
			{
				this.webUrlField = value;
			}
		}

		public string Logo
		{
			get
			{
				return this.logoField;
			}
			set
			{
				this.logoField = value;
			}
		}

		public string Language
		{
			get
			{
				return this.languageField;
			}
			set
			{
				this.languageField = value;
			}
		}

		public double Rating
		{
			get
			{
				return this.ratingField;
			}
			set
			{
				this.ratingField = value;
			}
		}

		public int ProgramId
		{
			get
			{
				return this.programIdField;
			}
			set
			{
				this.programIdField = value;
			}
		}

		public string City
		{
			get
			{
				return this.cityField;
			}
			set
			{
				this.cityField = value;
			}
		}

		public string State
		{
			get
			{
				return this.stateField;
			}
			set
			{
				this.stateField = value;
			}
		}

		public string Country
		{
			get
			{
				return this.countryField;
			}
			set
			{
				this.countryField = value;
			}
		}

		public bool IsFavorite
		{
			get
			{
				return this.isFavoriteField;
			}
			set
			{
				this.isFavoriteField = value;
			}
		}

		public int PresetId
		{
			get
			{
				return this.presetIdField;
			}
			set
			{
				this.presetIdField = value;
			}
		}

		public Genre[] Genres
		{
			get
			{
				return this.genresField;
			}
			set
			{
				this.genresField = value;
			}
		}

		public ProgramAvailability Availability
		{
			get
			{
				return this.availabilityField;
			}
			set
			{
				this.availabilityField = value;
			}
		}
	}
}
