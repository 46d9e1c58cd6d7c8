/*
 * Holds the program's display-language state in one shared instance: a fixed table of eight
 * languages and a dictionary of UI strings. The strings are loaded for the chosen language from an
 * embedded tab-separated resource. The static instance is built on first use of the class. Its
 * constructor fills the language table, picks the language whose English name appears in the
 * current culture's English name, and loads that language's strings. SetLanguageId reloads the
 * dictionary and switches languageId only on success; languageId also decides which folder the
 * help and trademarks paths point to. InitializeHelpFilesForFirstAppLaunch writes the embedded
 * help and trademarks files under i18n beside the executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// One row of the language table. It holds the id compared with the saved setting and used as a
    /// folder name, the field index of this language in each row of the string resource, the name
    /// shown to users, and the English name matched against the culture.
    /// </summary>
    internal class LanguageInfo
    {
        public int columnNo = 0;
        public string languageId = String.Empty;
        public string nativeName = String.Empty;
        public string englishName = String.Empty;
    }

    internal class Localize
    {
        #region private 
        private static readonly string className = "Localize";

        /// <summary>
        /// These three-letter ids also name the per-language help folders under i18n.
        /// </summary>
        private readonly string LANGID_ENU = "ENU";
        private readonly string LANGID_FRA = "FRA";
        private readonly string LANGID_DEU = "DEU";
        private readonly string LANGID_ESP = "ESP";
        private readonly string LANGID_RUS = "RUS";
        private readonly string LANGID_SVE = "SVE";
        private readonly string LANGID_CSY = "CSY";
        private readonly string LANGID_JPN = "JPN";

        /// <summary>
        /// Zero-based, tab-separated field index of each language's text within a row of the string
        /// resource; field 0 holds the string id, and Japanese sits at 2, ahead of the others.
        /// </summary>
        private readonly int COLUMNNO_ENU = 3;
        private readonly int COLUMNNO_FRA = 4;
        private readonly int COLUMNNO_DEU = 5;
        private readonly int COLUMNNO_ESP = 6;
        private readonly int COLUMNNO_RUS = 7;
        private readonly int COLUMNNO_SVE = 8;
        private readonly int COLUMNNO_CSY = 9;
        private readonly int COLUMNNO_JPN = 2;

        /// <summary>
        /// Shown in the language drop-down and mapped back to an entry by
        /// GetLanguageInfoWithNativeName, so each must be distinct.
        /// </summary>
        private readonly string NATIVENAME_ENU = "English";
        private readonly string NATIVENAME_FRA = "Français";
        private readonly string NATIVENAME_DEU = "Deutsch";
        private readonly string NATIVENAME_ESP = "Español";
        private readonly string NATIVENAME_RUS = "Русский";
        private readonly string NATIVENAME_SVE = "Svenska";
        private readonly string NATIVENAME_CSY = "Čeština";
        private readonly string NATIVENAME_JPN = "日本語";

        /// <summary>
        /// Searched for as substrings of the culture's English name in GetSystemLanguage, where the
        /// first entry in table order that matches wins.
        /// </summary>
        private readonly string ENUNAME_ENU = "English";
        private readonly string ENUNAME_FRA = "French";
        private readonly string ENUNAME_DEU = "German";
        private readonly string ENUNAME_ESP = "Spanish";
        private readonly string ENUNAME_RUS = "Russian";
        private readonly string ENUNAME_SVE = "Sweden";
        private readonly string ENUNAME_CSY = "Czech";
        private readonly string ENUNAME_JPN = "Japanese";

        private readonly string HELPROOTDIRNAME = "i18n";
        private readonly string HELP_FILENAME = "Foot Switch Configuration Tool Help.pdf";
        private readonly string HELPADMIN_FILENAME = "Foot Switch Configuration Tool Help_admin.pdf";
        private readonly string TRADEMARKS_FILENAME = "Trademarks.txt";

        /// <summary>
        /// Returned by GetLocalizedString for any id without a non-empty entry, so missing text
        /// shows up in the UI.
        /// </summary>
        private readonly string NOTFOUNDSTRING = "(NG)";

        /// <summary>
        /// Filled once in the constructor; its order, ENU first and JPN last, sets the drop-down
        /// order and the order in which GetSystemLanguage tests names.
        /// </summary>
        private List<LanguageInfo> langInfoList = new List<LanguageInfo>();

        /// <summary>
        /// Starts empty and is replaced as a whole by CreateLocalizedDictionary, only when a load
        /// yields at least one entry.
        /// </summary>
        private Dictionary<string, string> localizedDic = new Dictionary<string, string>();

        /// <summary>
        /// Copies length bytes starting at srcOffset and decodes them as UTF-8; a zero length gives
        /// an empty string.
        /// </summary>
        private string GetUTF8StringFromBuffer(byte[] srcBuf, long srcOffset, long length)
        {
            byte[] dstBuf = new byte[length];
            Array.Copy(srcBuf, srcOffset, dstBuf, 0, length);

            return System.Text.Encoding.UTF8.GetString(dstBuf);
        }

        /// <summary>
        /// Defaults to ENU when no table entry's English name is found inside the culture's English
        /// name; for example, a culture named "German (Germany)" contains "German" and yields DEU.
        /// </summary>
        private string GetSystemLanguage()
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(myMethod);

            string language = LANGID_ENU;

            string engName = Application.CurrentCulture.EnglishName;
            DebugLog.TraceDbg(String.Format("{0} engName={1}", myMethod, engName));
                
            foreach (LanguageInfo li in langInfoList)
            {
                if (engName.IndexOf(li.englishName) >= 0)
                {
                    language = li.languageId;
                    break;
                }
            }
            return language;
        }

        #region language info
        private void AddLanguageInfo(string languageId, int columnNo, string nativeName, string englishName)
        {
            LanguageInfo li = new LanguageInfo();
            li.languageId = languageId;
            li.columnNo = columnNo;
            li.nativeName = nativeName;
            li.englishName = englishName;

            langInfoList.Add(li);
        }

        /// <summary>
        /// Must run before GetSystemLanguage and CreateLocalizedDictionary, both of which search
        /// this list.
        /// </summary>
        private void CreateLanguageInfoList()
        {
            DebugLog.TraceDbg(String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            AddLanguageInfo(LANGID_ENU, COLUMNNO_ENU, NATIVENAME_ENU, ENUNAME_ENU);
            AddLanguageInfo(LANGID_FRA, COLUMNNO_FRA, NATIVENAME_FRA, ENUNAME_FRA);
            AddLanguageInfo(LANGID_DEU, COLUMNNO_DEU, NATIVENAME_DEU, ENUNAME_DEU);
            AddLanguageInfo(LANGID_ESP, COLUMNNO_ESP, NATIVENAME_ESP, ENUNAME_ESP);
            AddLanguageInfo(LANGID_RUS, COLUMNNO_RUS, NATIVENAME_RUS, ENUNAME_RUS);
            AddLanguageInfo(LANGID_SVE, COLUMNNO_SVE, NATIVENAME_SVE, ENUNAME_SVE);
            AddLanguageInfo(LANGID_CSY, COLUMNNO_CSY, NATIVENAME_CSY, ENUNAME_CSY);
            AddLanguageInfo(LANGID_JPN, COLUMNNO_JPN, NATIVENAME_JPN, ENUNAME_JPN);
        }

        /// <summary>
        /// Looks up the entry for the current languageId. The index check after the loop returns
        /// null when the loop ran to the end without a match, which includes an empty list.
        /// </summary>
        private LanguageInfo GetCurrentLanguageInfo()
        {
            LanguageInfo li = null;

            int i;
            for (i = 0; i < langInfoList.Count; i++)
            {
                li = langInfoList[i];
                if (languageId == li.languageId)
                {
                    break;
                }
            }
            if (i >= langInfoList.Count)
            {
                return null;
            }
            return li;
        }
        #endregion

        #region help file
        /// <summary>
        /// Gives i18n\&lt;languageId&gt; under the startup folder, or the i18n root itself if
        /// languageId matches no entry.
        /// </summary>
        private string GetCurrentHelpDirPath()
        {
            string helpDirPath = Path.Combine(Application.StartupPath, HELPROOTDIRNAME);

            LanguageInfo li = GetCurrentLanguageInfo();
            if (li != null)
            {
                helpDirPath = Path.Combine(helpDirPath, li.languageId);
            }
            return helpDirPath;
        }
        #endregion
        #endregion

        #region public
        public string languageId = String.Empty;

        /// <summary>
        /// Private, so the static instance is the only one. languageId is preset to ENU so the help
        /// paths resolve even if the first dictionary load fails. CreateLanguageInfoList has to
        /// come before the load, because GetSystemLanguage and CreateLocalizedDictionary search the
        /// list it fills.
        /// </summary>
        private Localize()
        {
            languageId = LANGID_ENU;

            CreateLanguageInfoList();
            CreateLocalizedDictionary(GetSystemLanguage());
        }

        /// <summary>
        /// Parses the embedded string table for one language. The resource is split on tab and CR
        /// into fields, CR LF ends a row, and the first two rows are skipped. In each later row,
        /// field 0 is the id and field li.columnNo is the text; a row with an empty id or empty
        /// text adds nothing. On any failure the current dictionary and languageId stay unchanged.
        /// </summary>
        public void CreateLocalizedDictionary(string languageId)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} languageId={1}", myMethod, languageId));

            // A null languageId throws on Length here; an empty one is logged and ignored.
            if (languageId.Length <= 0)
            {
                DebugLog.TraceErr(String.Format("{0} Invalid languageId", myMethod));
                return;
            }

            LanguageInfo li = GetLanguageInfoWithLanguageId(languageId);
            if (li == null)
            {
                DebugLog.TraceErr(String.Format("{0} Failed to get language info", myMethod));
                return;
            }

            // The resource holds every language side by side; only the field at columnNo is kept.
            byte[] srcBuf = FTSWTool.Properties.Resources.localizeStrings;
            if (srcBuf.Length==0)
            {
                DebugLog.TraceErr(String.Format("{0} Failed to read localize file", myMethod));
                return;
            }

            // start walks the buffer, offset and length mark the current field, and column and
            // line count fields within a row and rows from 0.
            long start = 0;
            long offset = 0;
            int length = 0;
            int column = 0;
            int line = 0;
            int columnNo = li.columnNo;
            string stringId = String.Empty;
            string value = String.Empty;
            Dictionary<string, string> dic = new Dictionary<string, string>();

            while (start < srcBuf.Length)
            {
                offset = start;
                length = 0;

                // Scans to the next tab or CR, excluding the delimiter from the field. Example:
                // for the bytes "ab\tc" starting at 0, the field gets offset 0 and length 2, and
                // start ends on 3, just past the tab.
                while ((srcBuf[start] != (byte)'\t') && (srcBuf[start] != (byte)'\r'))
                {
                    length ++;
                    start ++;
                }
                start++;

                // Rows 0 and 1 are not read, so data starts at the third row.
                if ((line != 1) && (line >= 2))
                {
                    if (column == 0)
                    {
                        // Field 0 comes first in each row, so stringId holds this row's id when the
                        // language field is reached.
                        stringId = GetUTF8StringFromBuffer(srcBuf, offset, length);
                    }

                    // Text is kept only when this row had a non-empty id in field 0.
                    if ((column == columnNo) && (stringId.Length > 0))
                    {
                        value = GetUTF8StringFromBuffer(srcBuf, offset, length);
                        if (value.Length > 0)
                        {
                            // A literal backslash-n in the table becomes a real line break, %@
                            // becomes the String.Format placeholder {0}, and surrounding double
                            // quotes are removed; for example, "Save %@?" turns into Save {0}?.
                            value = value.Replace("\\n", Environment.NewLine);
                            value = value.Replace("%@", "{0}");
                            value = value.Trim(new char[]{'"'});
                            // Dictionary.Add throws ArgumentException if the same id appears with
                            // text in two rows.
                            dic.Add(stringId, value);
                        }
                    }
                }

                column++;

                // start now sits just past the delimiter, so start - 1 is the delimiter. A CR
                // followed by LF ends the row, and the LF is skipped so the next field begins at
                // the next row's first byte; a CR without LF only ends a field.
                if ((srcBuf[start - 1] == (byte)'\r') && (srcBuf[start] == (byte)'\n'))
                {
                    start ++;
                    column = 0;
                    line ++;
                    stringId = string.Empty;
                    value = string.Empty;

                    // A language whose column number is 0 is refused as soon as two rows have been
                    // read, leaving the dictionary unchanged.
                    if ((line >= 2) && (columnNo == 0))
                    {
                        DebugLog.TraceErr(String.Format("{0} Not found this language Id, {1}", myMethod, languageId));
                        return;
                    }
                }
            }
            // An empty result keeps the previous dictionary, so a bad load leaves the earlier text
            // in place.
            if (dic.Count <= 0)
            {
                DebugLog.TraceErr(String.Format("{0} Failed to create localized dictionary", myMethod));
                return;
            }

            localizedDic = dic;

            // Set only after a successful load; the help and trademarks paths follow this value.
            this.languageId = languageId;
        }

        /// <summary>
        /// TryGetValue sets s to null on a miss, hence the null test; a missing id, an empty text
        /// and an empty dictionary all give (NG).
        /// </summary>
        public string GetLocalizedString(string id)
        {
            string s = string.Empty;

            if (localizedDic.Count > 0) 
            {
                localizedDic.TryGetValue(id, out s);
            }
            if ((s == null) || (s.Length <= 0))
            {
                s = NOTFOUNDSTRING;
            }
            return s;
        }

        /// <summary>
        /// Returns a new list on each call, in table order, so callers may change it without
        /// touching the table.
        /// </summary>
        public List<string> GetNativeLanguageNameList()
        {
            List<string> list = new List<string>();

            foreach (LanguageInfo li in langInfoList)
            {
                list.Add(li.nativeName);
            }
            return list;
        }

        /// <summary>
        /// Exact, case-sensitive match on the id, returning the table's own entry, or null when
        /// none matches.
        /// </summary>
        public LanguageInfo GetLanguageInfoWithLanguageId(string languageId)
        {
            LanguageInfo li = null;

            int i;
            for (i = 0; i < langInfoList.Count; i++)
            {
                li = langInfoList[i];
                if (languageId == li.languageId)
                {
                    break;
                }
            }
            if (i >= langInfoList.Count)
            {
                return null;
            }
            return li;
        }

        /// <summary>
        /// Maps a drop-down text back to its entry; a null name matches nothing and gives null.
        /// </summary>
        public LanguageInfo GetLanguageInfoWithNativeName(string nativeName)
        {
            LanguageInfo li = null;

            int i;
            for (i = 0; i < langInfoList.Count; i++)
            {
                li = langInfoList[i];
                if (nativeName == li.nativeName)
                {
                    break;
                }
            }
            if (i >= langInfoList.Count)
            {
                return null;
            }
            return li;
        }

        /// <summary>
        /// Creates i18n and one subfolder per table entry beside the executable. Then, for each
        /// entry, it writes the help, admin help and trademarks files from embedded resources where
        /// that file does not exist yet, so existing files are left as they are. It returns false
        /// at the first folder or write failure, leaving later languages unprocessed, and true once
        /// every file is present or written.
        /// </summary>
        public bool InitializeHelpFilesForFirstAppLaunch()
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(myMethod);

            string helpRootDirPath = Path.Combine(Application.StartupPath, HELPROOTDIRNAME);

            if (!Directory.Exists(helpRootDirPath))
            {
                try
                {
                    Directory.CreateDirectory(helpRootDirPath);
                }
                catch (Exception ex)
                {
                    DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, ex.ToString()));
                    return false;
                }
            }

            foreach (LanguageInfo li in langInfoList)
            {
                string langDirPath = Path.Combine(helpRootDirPath, li.languageId);

                if (!Directory.Exists(langDirPath))
                {
                    try
                    {
                        Directory.CreateDirectory(langDirPath);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, ex.ToString()));
                        return false;
                    }
                }

                string filePath = Path.Combine(langDirPath, HELP_FILENAME);
                if (!(File.Exists(filePath)))
                {
                    byte[] srcBuf = null;
                    // Picks the embedded help document for this entry's id; an id with no branch
                    // leaves srcBuf null and ends the method with false.
                    if (li.languageId == LANGID_ENU)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_ENU;
                    }
                    if (li.languageId == LANGID_FRA)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_FRA;
                    }
                    if (li.languageId == LANGID_DEU)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_DEU;
                    }
                    if (li.languageId == LANGID_ESP)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_ESP;
                    }
                    if (li.languageId == LANGID_RUS)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_RUS;
                    }
                    if (li.languageId == LANGID_SVE)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_SVE;
                    }
                    if (li.languageId == LANGID_CSY)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_CSY;
                    }
                    if (li.languageId == LANGID_JPN)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_JPN;
                    }
                    if (srcBuf == null)
                    {
                        DebugLog.TraceErr(String.Format("{0} No help file", myMethod));
                        return false;
                    }

                    // The finally block closes the stream after both a successful and a failed
                    // write.
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                        fs.Write(srcBuf, 0, srcBuf.Length);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, ex.ToString()));
                        return false;
                    }
                    finally
                    {
                        if (fs != null) fs.Close();
                    }
                }
                // Same steps for the admin help file.
                filePath = Path.Combine(langDirPath, HELPADMIN_FILENAME);
                if (!(File.Exists(filePath)))
                {
                    byte[] srcBuf = null;

                    if (li.languageId == LANGID_ENU)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_admin_ENU;
                    }
                    if (li.languageId == LANGID_FRA)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_admin_FRA;
                    }
                    if (li.languageId == LANGID_DEU)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_admin_DEU;
                    }
                    if (li.languageId == LANGID_ESP)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_admin_ESP;
                    }
                    if (li.languageId == LANGID_RUS)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_admin_RUS;
                    }
                    if (li.languageId == LANGID_SVE)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_admin_SVE;
                    }
                    if (li.languageId == LANGID_CSY)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_admin_CSY;
                    }
                    if (li.languageId == LANGID_JPN)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Foot_Switch_Configuration_Tool_Help_admin_JPN;
                    }
                    if (srcBuf == null)
                    {
                        DebugLog.TraceErr(String.Format("{0} No help(admin) file", myMethod));
                        return false;
                    }

                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                        fs.Write(srcBuf, 0, srcBuf.Length);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, ex.ToString()));
                        return false;
                    }
                    finally
                    {
                        if (fs != null) fs.Close();
                    }
                }
                // Same steps for the trademarks text.
                filePath = Path.Combine(langDirPath, TRADEMARKS_FILENAME);
                if (!(File.Exists(filePath)))
                {
                    byte[] srcBuf = null;

                    if (li.languageId == LANGID_ENU)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Trademarks_ENU;
                    }
                    if (li.languageId == LANGID_FRA)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Trademarks_FRA;
                    }
                    if (li.languageId == LANGID_DEU)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Trademarks_DEU;
                    }
                    if (li.languageId == LANGID_ESP)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Trademarks_ESP;
                    }
                    if (li.languageId == LANGID_RUS)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Trademarks_RUS;
                    }
                    if (li.languageId == LANGID_SVE)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Trademarks_SVE;
                    }
                    if (li.languageId == LANGID_CSY)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Trademarks_CSY;
                    }
                    if (li.languageId == LANGID_JPN)
                    {
                        srcBuf = FTSWTool.Properties.Resources.Trademarks_JPN;
                    }
                    if (srcBuf == null)
                    {
                        DebugLog.TraceErr(String.Format("{0} No Trademarks file", myMethod));
                        return false;
                    }

                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                        fs.Write(srcBuf, 0, srcBuf.Length);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, ex.ToString()));
                        return false;
                    }
                    finally
                    {
                        if (fs != null) fs.Close();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Both paths sit in the folder of the current languageId.
        /// </summary>
        public string GetHelpFilePath(bool admin)
        {
            if (admin)
            {
                return Path.Combine(GetCurrentHelpDirPath(), HELPADMIN_FILENAME);
            }
            return Path.Combine(GetCurrentHelpDirPath(), HELP_FILENAME);
        }

        public string GetTrademarksFilePath()
        {
            return Path.Combine(GetCurrentHelpDirPath(), TRADEMARKS_FILENAME);
        }
        #endregion

        #region static
        /// <summary>
        /// Built on first use of the class. Static initializers run in declaration order, so
        /// className is already set when the constructor logs.
        /// </summary>
        static private Localize instance = new Localize();

        static public Localize GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Reloads strings for the given id; if the load fails, the previous language stays in
        /// effect.
        /// </summary>
        static public void SetLanguageId(string languageId)
        {
            instance.CreateLocalizedDictionary(languageId);
        }

        /// <summary>
        /// Shorthand used by the forms, for example for LanguageForm's labels and button texts.
        /// </summary>
        static public string GetString(string id)
        {
            return instance.GetLocalizedString(id);
        }
        #endregion

    }
}
