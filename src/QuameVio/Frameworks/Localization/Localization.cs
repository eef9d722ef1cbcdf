using UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using QuameVio.ServerService;

namespace QuameVio.Frameworks.Localization
{
	public class Localization
	{
		public enum Language
		{
			English,
			French,
			Italian,
			German,
			Spanish,
			Dutch,
			LATAM,
            Portuguese,
            Meow,
			UNDEFINED
		}
		
		static private string s_language = "English";
		
		public static event Action LanguageChangeEvent;

		// dictionary of dictionaries: the outer dictionary is language:inner-dictionary pairs
		// the inner dictionary is text_id:value pairs 
		static private Dictionary< string, Dictionary< string, string > > localizationTable;
		public const string keyNotFoundString = "";

		//validate that we are loading the thing once.
		private static bool isInitialized = false;

		private static string[] s_headerLine = null;
        private const string CSV_FILENAME_GAME = "Localization";
        private const string CSV_FILENAME_CINEMA = "ApprovalLocalization";
        private const string EXTENSION_ON_CDN = ".csv";

        [RuntimeInitializeOnLoadMethod]
		private static void Initializer()
		{
			Initialize();
		}
		
		//initilize the first time it's accessed
		public static void Initialize()
		{
			if( isInitialized ) 
			{
				return;
			}

			string defaultLanguage = Application.systemLanguage.ToString();
			if(Application.systemLanguage == SystemLanguage.Unknown)
			{
				defaultLanguage = SystemLanguage.English.ToString();
			}

			SetLanguage( defaultLanguage );
			localizationTable = new Dictionary< string, Dictionary< string, string > >();
            
            SetupKeys(string.Empty, string.Empty);
            CheckWeActuallyHaveKeysForOurLanguage();
		}

        private static void CheckWeActuallyHaveKeysForOurLanguage()
        {
            string currentLanguage = s_language;
            if (string.IsNullOrEmpty(currentLanguage))
            {
                LogIt.Error(CSV_FILENAME_GAME, "null or empty currentLanguage");
                return;
            }

            List<string> activeLanguages = GetActiveLanguages();
            if (!activeLanguages.Contains(currentLanguage))
            {
                LogIt.Error(CSV_FILENAME_GAME, "Cannot find any keys for language :" + currentLanguage + ".So defaulting to English.");
                SetLanguage(Localization.Language.English);
            }
        }

        public static void CdnRefresh()
        {
            string gameLocalFilePath = GetLocalizationFilePath(CSV_FILENAME_GAME + EXTENSION_ON_CDN);
            string cineLocalFilePath = GetLocalizationFilePath(CSV_FILENAME_CINEMA + EXTENSION_ON_CDN);
                                    
            SetupKeys(cineLocalFilePath, gameLocalFilePath);            
        }

		public static void ApplyServerFile(string localFilePath)
		{
			if (File.Exists(localFilePath))
			{
				localizationTable = new Dictionary< string, Dictionary< string, string > >();
				ParseCSV(File.ReadAllText(localFilePath));
			}
		}

        private static string GetLocalizationFilePath(string csvFilenameWithExtension)
        {
            if (string.IsNullOrEmpty(csvFilenameWithExtension))
            {
                LogIt.Error(CSV_FILENAME_GAME, "Cannot GetLocalizationFilePath of a null or empty filename");
                return null;
            }

            IDownloadManager downloadManager = DownloadManager.Instance;
            string fullFilePath = downloadManager.GetLocalPath(csvFilenameWithExtension);
            if (!string.IsNullOrEmpty(fullFilePath))
            {
                return fullFilePath;
            }
            return null;
        }
        
        static void ParseCSV( string csv )
		{
			fgCSVReader.ReadLineDelegate lineReadDel = MyReader;
			try
			{
				fgCSVReader.LoadFromString( csv, lineReadDel );
			}
			catch (KeyNotFoundException keyException)
            {
                LogIt.Error(CSV_FILENAME_GAME, "Got " + keyException + ": " + keyException.Message + " lineReadDel: " + lineReadDel+". csv: "+csv);//don't want to let this crash the game
				return;
			}

			if( LanguageChangeEvent != null )
			{
				LanguageChangeEvent();
			}
		}

        private static void SetupKeys(string cineLocalFilePath = "", string gameLocalFilePath = "")
        {
            bool cineSetupCorrectly = false;
            if (string.IsNullOrEmpty(cineLocalFilePath))
            {
                bool defaultCineSetupCorrectly = AddKeysFromResourceFile(CSV_FILENAME_CINEMA);
                if (defaultCineSetupCorrectly)
                {
                    cineSetupCorrectly = true;
                }
            }
            else
            {
                bool localFilePathSetup = AddKeysFromLocalFile(cineLocalFilePath);
                if (localFilePathSetup)
                {
                    cineSetupCorrectly = true;
                }
                else
                {
                    bool defaultCineSetupCorrectly = AddKeysFromResourceFile(CSV_FILENAME_CINEMA);
                    if (defaultCineSetupCorrectly)
                    {
                        cineSetupCorrectly = true;
                    }
                }
            }

            bool gameSetupCorrectly = false;
            if (string.IsNullOrEmpty(gameLocalFilePath))
            {
                bool defaultGameSetupCorrectly = AddKeysFromResourceFile(CSV_FILENAME_GAME);
                if (defaultGameSetupCorrectly)
                {
                    gameSetupCorrectly = true;
                }
            }
            else
            {
                bool localFilePathSetup = AddKeysFromLocalFile(gameLocalFilePath);
                if (localFilePathSetup)
                {
                    gameSetupCorrectly = true;
                }
                else
                {
                    bool defaultGameSetupCorrectly = AddKeysFromResourceFile(CSV_FILENAME_GAME);
                    if (defaultGameSetupCorrectly)
                    {
                        gameSetupCorrectly = true;
                    }
                }
            }
            if (gameSetupCorrectly)
            {
                if( cineSetupCorrectly ) 
				{
					isInitialized = true;
				}
            }

            if (!isInitialized)
            {
                LogIt.Error(CSV_FILENAME_GAME, "Localization has failed to init().  Must be bad data. gameSetupCorrectly is " + gameSetupCorrectly + ". cineSetupCorrectly is " + cineSetupCorrectly);
                return;
            }

            if (!HasTextId("CharacterWild"))
            {
                LogIt.Error(CSV_FILENAME_GAME, "Missing CharacterWild value");                                
            }
        }

        private static bool AddKeysFromResourceFile(string fileNameNoExt)
        {
            TextAsset txtFile = Resources.Load<TextAsset>(fileNameNoExt);
            if (txtFile != null)
            {
                // Parse the file, storing the results in the localizationTable dictionary
                ParseCSV(txtFile.text);
                return true;
            }
            return false;
        }

        private static bool AddKeysFromLocalFile(string fullFilePath)
        {
            try
            {
                if (string.IsNullOrEmpty(fullFilePath))
                {
                    LogIt.Error(CSV_FILENAME_GAME, "AddKeysFroMLocalFile received a null or empty fullFilePath");
                    return false;
                }

                bool localFilePathExists = false;
                try
                {
                    localFilePathExists = File.Exists(fullFilePath);
                }
                catch (System.Exception e)
                {
                    //this can generate, for instance, System.ArgumentException: The specified file Name or path is not valid 
                    LogIt.Error(CSV_FILENAME_GAME, "AddKeysFromLocalFile ran File.Exists and received " + e + ": " + e.Message);
                    localFilePathExists = false;
                }
                
                if (localFilePathExists)
                {
                    string buffer = null;
                    try
                    {
                        buffer = File.ReadAllText(fullFilePath);
                    }
                    catch (Exception e)
                    {
                        LogIt.Error(CSV_FILENAME_GAME, "Got " + e + ": " + e.Message);//must be some disk error
                    }                    

                    if (string.IsNullOrEmpty(buffer))
                    {
                        LogIt.Error(CSV_FILENAME_GAME, "Failed to load and parse localization file - " + fullFilePath);
                    }
                    else
                    {                        
                        try
                        {
                            // Parse the file, storing the results in the localizationTable dictionary
                            ParseCSV(buffer);
                        }
                        catch (KeyNotFoundException keyException)
                        {
                            LogIt.Error(CSV_FILENAME_GAME, "keyException " + keyException + ": " + keyException.Message);
                            return false;
                        }
                        return true;
                    }
                }
                else
                {
                    string cdnFileNameOnly = Path.GetFileName(fullFilePath);
                    LogIt.Error(CSV_FILENAME_GAME, "Localization thinks a file " + cdnFileNameOnly + " should exist but we cannot find it.");
                }
            }
            catch (System.Exception e)
            {
                LogIt.Error(CSV_FILENAME_GAME, "AddKeysFromLocalFile received " + e + ": " + e.Message);
            }

            return false;
        }
        
        static void MyReader( int lineIndex, List< string > line )
		{
			if( line == null || line.Count <= 0 )
			{
				LogIt.Error(CSV_FILENAME_GAME, "MyReader is missing line");
                return;
			}
			if( lineIndex == 0 )
			{
				ParseHeaderRow( line );
				return;
			}
			
			string key = line[0];

			if(string.IsNullOrEmpty(key))
			{
				bool isEmptyLine = true;
				string lineContents = string.Empty;
				for(int i=0;i<line.Count;i++)
				{
					if(!string.IsNullOrEmpty(line[i]))
					{
						isEmptyLine = false;
					}
					lineContents += line[i];
					if( i< line.Count -1 )
					{
						lineContents += ", ";
					}
				}
				if(!isEmptyLine)
				{
					LogIt.Warn(CSV_FILENAME_GAME, "null or empty key on line "+lineIndex+" with value "+ lineContents);
				}
			}
			else
			{
				if( line.Count > 1 )
				{
					for( int i=1; i<line.Count; i++ )
					{
						if(i >= s_headerLine.Length)
						{
                            continue;
						}
						
						try
						{
							string language = s_headerLine[i];
							if( string.IsNullOrEmpty(language) )
							{
								LogIt.Warn(CSV_FILENAME_GAME, "Received an empty or null language on lineIndex "+lineIndex+", col "+i+". There is probably a blank spot in the column where the language id should be.");
                                continue;
							}
							
							Dictionary< string, string > keyValueTable;
							if (localizationTable.TryGetValue(language, out keyValueTable) == false)
							{
								LogIt.Error(CSV_FILENAME_GAME, "Could not find a Localization Key and Value dictionary for language " + language);
                                continue;
							}

                            var value = line[i];
							if(!string.IsNullOrEmpty(value))
							{
								if (keyValueTable.ContainsKey(key))
								{
									if (isInitialized)
										keyValueTable[key] = value;
									else
										LogIt.Error(CSV_FILENAME_GAME, "Repeat key found in localization doc - " + key);
								}
								else
								{
									keyValueTable[key] = value;
								}
							}
						}
						catch ( KeyNotFoundException keyException)
                        {
                            LogIt.Error(CSV_FILENAME_GAME, "On key " + key +" on col "+ i + ", MyReader received a " + keyException +": " + keyException.Message + " ");//just to be crazy safe
						}
					}
				}
			}
		
		}
		
		static void ParseHeaderRow( List<string> headerLine )
		{
			if(headerLine == null|| headerLine.Count <= 0)
			{
				LogIt.Error(CSV_FILENAME_GAME, "No header row to parse");
				return;
			}
			
			s_headerLine = headerLine.ToArray();
			
			for( int i=1; i<headerLine.Count; i++ )
			{
				if( string.IsNullOrEmpty(headerLine[i]) )
				{
					LogIt.Warn(CSV_FILENAME_GAME, "A localization file had a null or empty headerline with index "+i+". There is probably a blank spot where a language id is supposed to be.");
				}
				else if( localizationTable != null && !localizationTable.ContainsKey(headerLine[i]))
				{
					localizationTable.Add(headerLine[i], new Dictionary<string, string>());
				}
			}
		}
		
		/// Returns the localized text for the id
		public static string GetText(string id, string selectedLanguage = null)
		{
			if( ! isInitialized )
			{
				Initialize();
			}
			
			if( string.IsNullOrEmpty(id) )
			{
				return string.Empty;
			}
			
			if( !localizationTable.ContainsKey( s_language ) )
			{
				return " "+id;
			}
			if( !localizationTable[ s_language ].ContainsKey(id) )
			{
				return " "+id;
			}
					
			string language = s_language;
			if(selectedLanguage != null)
			{ 
				language = selectedLanguage;
			}
			if( !localizationTable.ContainsKey( language ) || !localizationTable[ language ].ContainsKey(id) )
			{
				return " "+id;
			}
			
			string strToReturn = localizationTable[ language ][ id ];

			//handle new lines by replacing the two literal '\n':
			strToReturn = strToReturn.Replace("\\n","\n");

			return strToReturn;
		}
		
		/// Formats a large amount for the current language, shortened with a K, M or B suffix
		public static string ConvertLargeInt(int amount)
		{
			if( ! isInitialized )
			{
				Initialize();
			}
			string id = "Numerical";
			
			if( !localizationTable.ContainsKey( s_language ) )
			{
				return " "+s_language;
			}
			if( !localizationTable[ s_language ].ContainsKey(id) )
			{
				return " "+id;
			}
			
			string c = string.Empty;
			float amt = amount;
			if( amt >= 100000.0f )
			{
				amt = amt/1000.0f;
				c = "K";
			}
			if( amt >= 100000.0f )
			{
				amt = amt/1000.0f;
				c = "M";
			}
			if( amt >= 100000.0f )
			{
				amt = amt/1000.0f;
				c = "B";
			}
			
			if(string.IsNullOrEmpty(c))
			{
				return ConvertInt(amount);
			}
			
			
			string converted =  ConvertFloat(amt,"N2");
			if(amt >= 1000.0f)
			{
				converted = converted.Substring(0,converted.Length - 1);
			}
			if(amt >= 10000.0f)
			{
				converted = converted.Substring(0,converted.Length - 2);
			}
			return converted+c;
		}
		
		/// Formats an integer with the number format of the current language
		public static string ConvertInt(int amount)
		{
			if( ! isInitialized )
			{
				Initialize();
			}
			string id = "Numerical";
			
			if( !localizationTable.ContainsKey( s_language ) )
			{
				return " "+s_language;
			}
			if( !localizationTable[ s_language ].ContainsKey(id) )
			{
				return " "+id;
			}
			
			return amount.ToString("N0",CultureInfo.CreateSpecificCulture(localizationTable[ s_language ][ id ]));
		}

		/// Formats a float with the number format of the current language
		public static string ConvertFloat(float amount,string format)
		{
			if( ! isInitialized )
			{
				Initialize();
			}
			string id = "Numerical";
			
			if( !localizationTable.ContainsKey( s_language ) )
			{
				return " "+s_language;
			}
			if( !localizationTable[ s_language ].ContainsKey(id) )
			{
				return " "+id;
			}
			
			return amount.ToString(format,CultureInfo.CreateSpecificCulture(localizationTable[ s_language ][ id ]));
		}
		
		
		//pass the language as a language name like "en-US", "English" or "en" 
		public static void SetLanguage( string newLanguage )
		{
			if( newLanguage == s_language )
			{
				return;
			}

            #if UNITY_ANDROID && !UNITY_EDITOR
            // Set the language to latam to fix the currency conversion if language is set to Spanish
            if (newLanguage == Language.Spanish.ToString())
            {
                try
                {
                    var cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
                    if (!string.IsNullOrEmpty(cultureInfo.Name))
                    {
                        if (cultureInfo.Name.Length != 5)
                        {
                            LogIt.Error(CSV_FILENAME_GAME, "Culture name does not have a length of five. It has a length of " + cultureInfo.Name.Length);
                        }
                        else if (cultureInfo.Name.ToLower() == "es-mx" || cultureInfo.Name.ToLower() == "es_mx")
                        {
                            newLanguage = Language.LATAM.ToString();
                        }
                        Dictionary<string, object> crashResearch = new Dictionary<string, object>();
                        crashResearch["cultureName"] = cultureInfo.Name;
                        QuameVio.Analytics.Analytics.CrashResearch(crashResearch);
                    }
                }
                catch (AndroidJavaException)
                {
                    LogIt.Error(CSV_FILENAME_GAME, "Unable to use PreciseLocale.");
                    newLanguage = Language.Spanish.ToString();
                }
            }
            
            #endif // UNITY_ANDROID && !UNITY_EDITOR

            LogIt.Log("Localization::SetLanguage(" + newLanguage + ")");
			s_language = newLanguage;

			if( LanguageChangeEvent != null )
			{
				LanguageChangeEvent();
			}
		}

		//set the language from an enum Language
		public static void SetLanguage( Language language )
		{
			SetLanguage(language.ToString());
		}

		public static string GetLanguage()
		{
			return s_language;
		}
		
		public static Language GetLanguageEnum()
		{
			try
			{
				if(string.IsNullOrEmpty(s_language))
				{
					LogIt.Error(CSV_FILENAME_GAME, "null or empty s_language");
					return Language.English;
				}

				return (Language)Enum.Parse(typeof(Language), s_language);
			}
			catch (Exception e)
			{
				LogIt.Error(CSV_FILENAME_GAME, "Received "+e + ": " + e.Message);
				return Language.English;
			}
		}

        public static List<string> GetActiveLanguages()
        {
            if (s_headerLine == null)
            {
                LogIt.Error(CSV_FILENAME_GAME, "Cannot get languages. null s_headerLine.");
                return new List<string>();
            }
            List<string> languages = new List<string>(s_headerLine);
            if (languages.Count > 0)
            {
                languages.RemoveAt(0);
            }
            return languages;
        }

		/// Returns whether or not a key was found for the language
		public static bool HasTextId(string id)
		{
			if( ! isInitialized )
			{
				Initialize();
			}
			
			if( string.IsNullOrEmpty(id) )
			{
				return false;
			}
			
			if( !localizationTable.ContainsKey( s_language ) )
			{
				return false;
			}
			if( !localizationTable[ s_language ].ContainsKey(id) )
			{
				return false;
			}
					
			return true;
		}
	}
}
