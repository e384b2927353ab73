/*
 * Serves localized strings from one shared instance. A caller first sets the resource base name
 * and the assembly that holds it, then asks for a token in one of the listed languages. The first
 * lookup builds a ResourceManager from those two settings and keeps it. Each lookup maps the
 * language to a culture code and makes it the calling thread's UI culture, which stays set after
 * the call returns. It then reads the token; any failure is logged and yields an empty string.
 */
using System;

namespace EVVETIA.GEN.Tools
{
	/// <summary>
	/// The Singleton class defines the `GetInstance` method that serves as an
	/// alternative to constructor and lets clients access the same instance
	/// of this class over and over.
	/// </summary>
	public class SymelorResourceManager
	{
		private string m_ProductStringResource = string.Empty;
		private System.Reflection.Assembly m_callingAssembly = null;
		private LogMessages m_EventLog = null;
		private System.Resources.ResourceManager _RM = null;

		/// <summary>
		/// The Singleton's constructor should always be private to prevent direct
		/// construction calls with the `new` operator.
		/// </summary>
		private SymelorResourceManager() 
		{
			m_EventLog = new LogMessages("SymelorResourceManager");
		}

		/// <summary>
		/// Resource file for textual strings.
		/// </summary>
		public string ProductStringResource
		{
			get
			{
				return m_ProductStringResource;
			}
			set
			{
				m_ProductStringResource = value;
			}
		}

		/// <summary>
		/// Assembly relative to resource file.
		/// </summary>
		public System.Reflection.Assembly CallingAssembly
		{
			get
			{
				return m_callingAssembly;
			}
			set
			{
				m_callingAssembly = value;
			}
		}

		private static SymelorResourceManager m_instance = null;
		private static readonly object padlock = new object();

		/// <summary>
		/// Instance represents this Singleton Process.
		/// </summary>
		public static SymelorResourceManager Instance
		{
			get
			{
				// The lock ensures that concurrent first calls create only one instance.
				lock(padlock)
				{
					if (m_instance == null)
					{
						m_instance = new SymelorResourceManager();
					}
			             
					return m_instance;
				}
			}
		}

		/// <summary>
		/// Retrieve textual string from resource file for localization support.
		/// </summary>
		/// <param name="token">The token to read from the Resource File</param>
		/// <param name="LanguageID">The language to use</param>
		public string GetString(string token, eSymelorLanguages LanguageID)
		{
			string sRet = string.Empty;
			string sLocalizationCode = string.Empty;

			try
			{
				LoadResources( );
				sLocalizationCode = getLanguageCode( LanguageID );
				System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(sLocalizationCode);
				// GetString without a culture argument reads the UI culture just set. If
				// LoadResources failed, _RM is still null, and the resulting exception is handled
				// by the catch below.
				sRet = _RM.GetString( token );
			}
			catch( Exception ex )
			{
				m_EventLog.LogError("GetString caught Exception getting token: " + token + 
					" for language: " + sLocalizationCode + 
					" For exception: " + ex.Message, ex );
			}

			// This is empty after any failure; for a token the resources lack, it is whatever the
			// ResourceManager returns, which is null.
			return sRet;
		}

		/// <summary>
		///Load the file.
		/// </summary>
		private void LoadResources()
		{
			string sErrorMessage = string.Empty;

			try
			{
				if( ( m_ProductStringResource == null ) || ( m_ProductStringResource.Equals( string.Empty ) ) )
				{
					sErrorMessage = "EasyResourceManage::ProductStringResource is either null or empty.";
					m_EventLog.LogError( sErrorMessage );
					throw new Exception( sErrorMessage );
				}

				if( m_callingAssembly == null )
				{
					sErrorMessage = "EasyResourceManage::Assembly Reference is null.";
					m_EventLog.LogError( sErrorMessage );
					throw new Exception( sErrorMessage );
				}

				// The manager is created once and reused, so ProductStringResource or
				// CallingAssembly set later do not replace it.
				if( _RM == null )
				{
					_RM = new System.Resources.ResourceManager( m_ProductStringResource, m_callingAssembly );
				}
			}
			catch( Exception ex )
			{
				// Errors, including the two thrown above, are logged here and not rethrown, so
				// GetString carries on with _RM possibly still null.
				m_EventLog.LogError( "LoadResources caught Exception", ex);
			}
			finally
			{
			}
		}

		private string getLanguageCode( eSymelorLanguages eLanguage )
		{
			// Unlisted values fall back to English; for example, Chinese maps to the traditional
			// Chinese culture zh-CHT.
			string sRet = "en";

			try
			{
				switch( eLanguage )
				{
					case eSymelorLanguages.English:
						sRet = "en";
						break;

					case eSymelorLanguages.French:
						sRet = "fr";
						break;

					case eSymelorLanguages.Chinese:
						sRet = "zh-CHT";
						break;

					case eSymelorLanguages.Spanish:
						sRet = "es";
						break;

					case eSymelorLanguages.Czech:
						sRet = "cs";
						break;

					case eSymelorLanguages.German:
						sRet = "de";
						break;

					default:
						sRet = "en";
						break;
				}
			}
			catch
			{
				return "en";
			}
return sRet;
		}
	}
}
