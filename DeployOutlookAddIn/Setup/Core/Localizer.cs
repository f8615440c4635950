/*
 * Loads per-language string tables from embedded XML resources and serves translated text through
 * one shared instance. InitialiseLangList must run first: it finds which language resources exist
 * in the assembly, keeps their streams, and loads each one through SetLanguage. Because "en" is
 * probed first, the English table is built before any other language fills its gaps from it.
 * SetLanguage reloads m_sentences from a cached stream, then calls Localize on every registered
 * ILocalizable item. GetText and the name lookups only read the dictionaries filled by these
 * steps.
 */
using Zaltavex.GarviTra.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Setup.Core
{
    public class Localizer
    {
        /// <summary>
        /// Key-to-text table read by GetText; rebuilt by InitializeTextDecoder on each language
        /// switch.
        /// </summary>
        private Dictionary<string,string> m_sentences = new Dictionary<string,string>();
        /// <summary>
        /// Language code to its embedded resource stream; the streams stay open and are rewound on
        /// each switch, so a language reloads without fetching the resource again.
        /// </summary>
        private Dictionary<string,Stream> m_languages = new Dictionary<string, Stream>();
        /// <summary>
        /// Copy of the English table taken when "en" loads; other languages take their missing keys
        /// from it, and it stays empty if no English resource was found.
        /// </summary>
        private Dictionary<string, string> m_basicSentences = new Dictionary<string, string>();

        /// <summary>
        /// Code to native name, filled only for languages that loaded without error in
        /// InitialiseLangList; Translate reads it.
        /// </summary>
        private Dictionary<string, string> m_langFullStrings = new Dictionary<string, string>();

        /// <summary>
        /// Native name to code for TranslateReverse; the names in m_langDepository are all
        /// distinct, so the reverse Add never collides.
        /// </summary>
        private Dictionary<string, string> m_langFullStringsReversed = new Dictionary<string, string>();

        /// <summary>
        /// Codes whose resource was found and non-empty, in m_langList order, including any that
        /// later failed to parse.
        /// </summary>
        private List<string> m_availableLangs = new List<string>();

        /// <summary>
        /// No removal or duplicate check here, so an item registered twice is localized twice.
        /// </summary>
        private List<ILocalizable> m_localizableItems = new List<ILocalizable>();

        /// <summary>
        /// Codes probed, in this order; "en" comes first so the English fallback table exists
        /// before any other language merges from it.
        /// </summary>
        private string[] m_langList = { "en", "ar", "cs", "dk", "de", "el", "es", "la", "fr", "kr", "hu", "jp", "nl", "no", "is", "it", "pl", "pt", "ru", "sk", "fi", "se", "th", "tr"};

        /// <summary>
        /// Native display name for each code; every code in m_langList has an entry here.
        /// </summary>
        Dictionary<string, string> m_langDepository = new Dictionary<string, string>(){    {"en","English"},
                                                                                            {"cs","Česky"},
                                                                                            {"de","Deutsch"},
                                                                                            {"fr","Français"},
                                                                                            {"hu","Magyar"},
                                                                                            {"it","Italiano"},
                                                                                            {"kr","한국어"},
                                                                                            {"pl","Polski"},
                                                                                            {"pt","Português Brasileiro"},
                                                                                            {"ru","Русский"},
                                                                                            {"se","Svenska"},
                                                                                            {"th","ภาษาไทย"},
                                                                                            {"la","Español - Sudamérica"},
                                                                                            {"es","Español"},
                                                                                            {"fi","Suomi"},
                                                                                            {"dk","Dansk"},
                                                                                            {"is","Íslenska"},
                                                                                            {"jp","日本語"},
                                                                                            {"nl","Nederlands"},
                                                                                            {"no","Norsk"},
                                                                                            {"sk","Slovenčina"},
                                                                                            {"tr","Türkçe"},
                                                                                            {"ar","العربية"},
                                                                                            {"el","ελληνικά"}
                                                                                        };

        /// <summary>
        /// Private so the only instance is the one created by Nested.
        /// </summary>
        private Localizer()
        {
        }

        /// <summary>
        /// The nested class's static constructor creates the instance on first access, and the
        /// runtime runs it once.
        /// </summary>
        public static Localizer Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers affect the localizer.
        /// </summary>
        public List<string> AvailableLangs
        {
            get 
            { 
                return m_availableLangs; 
            }
        }

        /// <summary>
        /// Null until a language loads; set only after the sentences are rebuilt and the registered
        /// items localized.
        /// </summary>
        public string CurrentLang { get; private set; }

        public void RegisterForLocalization(ILocalizable localizableItem)
        {
            m_localizableItems.Add(localizableItem);
        }

        /// <summary>
        /// Runs in registration order; SetLanguage calls it before updating CurrentLang, so items
        /// see the new sentences while CurrentLang still holds the previous code.
        /// </summary>
        public void CallForLocalization()
        {
            foreach (var item in m_localizableItems)
                item.Localize();
        }

        /// <summary>
        /// Code to native name, e.g. "de" gives "Deutsch" once German has loaded.
        /// </summary>
        public string Translate(string lang)
        {
            string result = "Unknown";
            // TryGetValue sets result to null on a miss, so "Unknown" has to be put back.
            if (!m_langFullStrings.TryGetValue(lang, out result))
                result = "Unknown";
            return result;
        }

        /// <summary>
        /// Inverse of Translate: "Deutsch" gives "de"; unknown names give "Unknown", restored after
        /// TryGetValue nulls result.
        /// </summary>
        public string TranslateReverse(string fullLangString)
        {
            string result = "Unknown";
            if (!m_langFullStringsReversed.TryGetValue(fullLangString, out result))
                result = "Unknown";
            return result;
        }


        /// <summary>
        /// Looks in the assembly that contains the Localizer itself.
        /// </summary>
        public void InitialiseLangList(string prefix)
        {
            InitialiseLangList(prefix, System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Probes "{prefix}.{lang}.lang.xml" for each code, e.g. prefix "P" and "de" give
        /// "P.de.lang.xml". Each found language is loaded once through SetLanguage, so afterwards
        /// the last language that loaded without error is current. Dictionary.Add throws for an
        /// existing key, so a second call on the same instance throws.
        /// </summary>
        public void InitialiseLangList(string prefix, Assembly assembly) 
        {
            Logger.Write("Initializing localizer.");
            foreach (string lang in m_langList)
            {
                Stream langStream = Tools.GetStream(string.Format("{0}.{1}.lang.xml", prefix, lang), assembly);
                // A missing resource gives null; an empty one is skipped as well.
                if (langStream != null && langStream.Length > 0)
                {
                    m_languages.Add(lang, langStream);
                    m_availableLangs.Add(lang);
                    // Loading here also checks the XML: a language that fails to parse stays in
                    // m_availableLangs but gets no entry in the name maps.
                    if (SetLanguage(lang))
                    {
                        m_langFullStrings.Add(lang, GetLocalizedLanguageName(lang));
                        m_langFullStringsReversed.Add(GetLocalizedLanguageName(lang), lang);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Null or empty asks for "en", unless no language is current yet and English is
        /// unavailable. Unknown codes fall back to "en", so true can mean English was chosen
        /// instead: SetLanguage("xx") returns whatever SetLanguage("en") returns. Returns false
        /// when English itself can't be found or parsing throws, and CurrentLang then keeps its old
        /// value.
        /// </summary>
        public bool SetLanguage(string lang)
        {
            Logger.Write(string.Format("Required language: {0}", lang));
            string defaultLang = "en";
            if (string.IsNullOrEmpty(lang))
            {
                if (string.IsNullOrEmpty(CurrentLang) && !m_languages.ContainsKey(defaultLang))
                {
                    Logger.Write(string.Format("null language requested and cannot fallback to {0}", defaultLang));
                    return false;
                }
                Logger.Write(string.Format("null language requested. Falling back to {0}", defaultLang));
                lang = defaultLang;
            }
            // Asking for the current language skips reparsing and re-localizing.
            if (lang.Equals(CurrentLang)) return true;
            try
            {
                Stream langStream;
                if (!m_languages.TryGetValue(lang, out langStream))
                {
                    if (lang.Equals(defaultLang))
                    {
                        Logger.Write(string.Format("Failed to get lang stream for lang {0}", lang));
                        return false;
                    }
                    // Recursion goes at most one level: the retry passes "en", which either loads,
                    // is already current, or hits the false branch above.
                    return SetLanguage(defaultLang);
                }
                // An earlier load may have read this stream to its end, so it is rewound before
                // parsing.
                langStream.Seek(0, System.IO.SeekOrigin.Begin);
                InitializeTextDecoder(langStream, lang);
                CallForLocalization();
                CurrentLang = lang;
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteEx(string.Format("Failed to set language {0}", lang), e);
                return false;
            }   
        }
        
        /// <summary>
        /// A missing key gives "ERR: " plus the key, e.g. "ERR: HELLO", instead of throwing.
        /// </summary>
        public string GetText(string constant)
        {
            string retVal;
            if (!m_sentences.TryGetValue(constant, out retVal))
                retVal = string.Format("ERR: {0}", constant);
            return retVal;
        }

        /// <summary>
        /// Looks up "LANG_" plus the code in the current sentences, so the name comes out in the
        /// active language; GetLocalizedLanguageName uses the fixed native names instead.
        /// </summary>
        public string GetLanguageName(string lang)
        {
            return GetText(string.Format(System.Globalization.CultureInfo.InvariantCulture, "LANG_{0}", lang));
        }

        /// <summary>
        /// Native name from m_langDepository whatever the current language; codes not in the table
        /// give "English".
        /// </summary>
        public string GetLocalizedLanguageName(string lang)
        {
            string retVal;
            if (!m_langDepository.TryGetValue(lang, out retVal))
                retVal = "English";
            return retVal;
        }

        /// <summary>
        /// Rebuilds m_sentences from one language's XML. The document's first child node must be
        /// the root element; each child of it that has an attribute adds first-attribute value →
        /// inner text. For "en" the result becomes the fallback table; for other languages, English
        /// keys missing from the file are added, e.g. English {A, B} and German {A} give German A
        /// plus English B. Any failure, a repeated key included, is rethrown as a plain Exception.
        /// </summary>
        void InitializeTextDecoder(Stream langStream, string lang = "en")
        {
            try
            {
                // Cleared before parsing, so a load that throws leaves the table empty or partly
                // filled.
                m_sentences.Clear();
                XmlDocument doc = new XmlDocument();
                doc.Load(langStream);

                XmlNodeList nodeList = doc.ChildNodes;  //'language' node
                if (nodeList != null && nodeList.Count > 0)
                {
                    XmlNodeList rootNodes = nodeList[0].ChildNodes;  //'language' child
                    if (rootNodes != null && rootNodes.Count > 0)
                    {
                        foreach (XmlNode node in doc.ChildNodes[0].ChildNodes)
                        {
                            XmlAttributeCollection attribCollection = node.Attributes;
                            if (attribCollection != null && attribCollection.Count > 0)
                            {
                                // Only the first attribute is used as the key, whatever its name.
                                string name = attribCollection[0].InnerText;
                                string val = node.InnerText;
                                // Add throws on a repeated key, which surfaces as the
                                // corrupted-file exception below.
                                m_sentences.Add(name, val);
                            }
                        }
                    }
                }
                // Concat followed by ToDictionary builds a new dictionary; the Where filter keeps
                // the keys unique, so ToDictionary does not throw.
                if (lang == "en")
                    m_basicSentences = new Dictionary<string,string>(m_sentences);
                else
                    m_sentences = m_sentences.Concat(m_basicSentences.Where(x => !m_sentences.Keys.Contains(x.Key))).ToDictionary(x => x.Key, x => x.Value);
            }
            catch (Exception e)
            {
                // The original exception is kept only as text in the message, not as
                // InnerException.
                throw new Exception(String.Format("File with localization is corrupted. Error: {0}",e.ToString()));
            }
        }

        /// <summary>
        /// Holds the singleton; its static constructor runs on the first read of instance, which
        /// makes creation lazy and happen once.
        /// </summary>
        private class Nested
        {
            internal static readonly Localizer instance;

            static Nested()
            {
                instance = new Localizer();
            }
        }
    }
}
