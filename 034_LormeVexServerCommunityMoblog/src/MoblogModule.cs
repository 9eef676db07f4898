using System;

using LormeVexServer.Common.Modules;
using LormeVexServer.Common;
using LormeVexServer.Community.Configuration;
using LormeVexServer.Community.DocumentArchive;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Community.Modules;
using LormeVexServer.Community.Licensing;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Moblog module
	/// </summary>
	[ModuleDependency(typeof(DocumentArchiveModule), typeof(ImageGalleryModule), typeof(MyPageModule))]
	public class MoblogModule : IModule
	{
		#region Content provider

		// Variables

		private LormeVexServer.Community.Moblog.ContentProviderBase[] m_providers;



        /// <summary>
        /// The singleton instance of the Moblog module.
        /// </summary>
		private static MoblogModule m_instance;


		private string m_msIsdnAttributeName;

		#endregion


		#region Constructor

		/// <summary>
		/// Initializes a new instance of the MoblogModule class.
		/// </summary>
		public MoblogModule()
		{
		}

		#endregion





		#region IModule Members


		/// <summary>
		/// Gets the single instance of the Moblog module.
		/// </summary>
		public static MoblogModule Instance
		{
			get
			{
				return m_instance;
			}
		}

		/// <summary>
		/// Gets all <see cref="ContentProviderBase"/>
		/// </summary>
		public ContentProviderBase[] ContentProviders
		{
			get
			{
				return m_providers;
			}
		}






		/// <summary>
		/// Called when the module loads.
		/// </summary>
		/// <param name="context">The context under which the community is loaded.</param>
		public void OnApplicationStart(CommunityContext context)
		{
			// Begin trusted licensed mode
			LicenseProvider.BeginTrustedMode();

			// Save instance
			m_instance = this;

			// Load configuration values for moblog module
			Configuration.Moblog.MoblogElement moblogSection = Configuration.LormeVexServerCommunitySection.Instance.MoblogElement;
			// Read once at start, so a change to the configuration takes effect only after a
			// restart.
			m_msIsdnAttributeName = moblogSection.MsIsdnAttributeName;



			// Initializes all content providers
			object[] providers = Settings.GetInstancesOfBaseType(typeof(LormeVexServer.Community.Moblog.ContentProviderBase));
			
			// Create collection of providers
			m_providers = new LormeVexServer.Community.Moblog.ContentProviderBase[providers.Length];

			// Copy the created providers
			if (providers.Length > 0)
				providers.CopyTo(m_providers, 0);



			// End trusted licensed mode
			LicenseProvider.EndTrustedMode();
		}



		/// <summary>
		/// Gets the name of by the user ms-isdn attribute
		/// </summary>
		public string MsIsdnAttributeName
		{
			get
			{
				return m_msIsdnAttributeName;
			}
		}




		/// <summary>
		/// Gets unreferenced because this is not used. But only used because of the IModule implementation
		/// </summary>
		public string AdministrationControl
		{
			get
			{
				return null;
			}
		}


		/// <summary>
		/// The name of the module
		/// </summary>
		public string Name
		{
			get
			{
				return "Moblog";
			}
		}

		/// <summary>
		/// unique name of the module
		/// </summary>
		public string UniqueName
		{
			get
			{
				// This value is the first part of every cache key in the module, so changing it
				// makes earlier cached keys unreachable.
				return "moblog";
			}
		}

		#endregion
	}
}
