using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace FTSWTool
{
    /// <summary>
    /// Single shared instance holding public fields that other code reads and writes. It is
    /// persisted as Settings.xml beside the executable.
    /// </summary>
    class Settings
    {
        #region Member Variables

        private static readonly string className = @"Settings";

        private static Settings instance = new Settings();

        // 設定ファイル名称
        private readonly string SETTINGS_FILENAME = @"Settings.xml";

        // 設定ファイル XML タグ情報
        private readonly string ELEMENT_FTSWTOOL = @"FTSWTool";
        private readonly string ELEMENT_SETTINGS = @"Settings";
        private readonly string ELEMENT_LANGUAGE = @"Language";
        private readonly string ELEMENT_WRITINGMODEMSG = @"WritingModeMsg";
        private readonly string ELEMENT_LASTSELECTEDDEVICE = @"LastSelectedDevice";
        private readonly string ELEMENT_LASTSELECTEDTEMPLATE = @"LastSelectedTemplate";

        // 設定ファイル XML 属性情報
        private readonly string ATTRIBUTE_VERSION = @"version";

        #endregion

        #region Member Variables (refered from each)

        // バージョン
        private readonly string currentVersion = @"1.0.0.0";

        // バージョン
        // 設定ファイルから読み込んだデータを格納する。
        public string version = String.Empty;

        // 言語
        public string language = String.Empty;

        // 書き込みモード終了時のメッセージ表示
        public int writingModeMsg = 1;

        // 最終選択デバイス
        public string lastSelectedDevice = String.Empty;

        // 最終選択テンプレート
        public string lastSelectedTemplate = String.Empty;

        #endregion

        #region Constructors, Destructor

        private Settings()
        {
        }

        #endregion

        #region Private Methods

        private String GetSettingFilePath()
        {
            return Path.Combine(Application.StartupPath, SETTINGS_FILENAME);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false only when the file is missing. An XmlException is logged and true is still
        /// returned, with whatever values were read before the error.
        /// </summary>
        public bool LoadSettings()
        {
            DebugLog.TraceDbg(String.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            string settingFilePath = GetSettingFilePath();

            // 設定ファイルが存在しなければ false を返す
            if(!File.Exists(settingFilePath))
            {
                return false;
            }

            XmlTextReader xmlTextReader = new XmlTextReader(settingFilePath);
            // A DOCTYPE makes Read throw XmlException, which is caught below.
            xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;

            bool isSettings = false;
            bool isLanguage = false;
            bool isWritingModeMsg = false;
            bool isLastSelectedDevice = false;
            bool isLastSelectedTemplate = false;

            try
            {
                while(xmlTextReader.Read())
                {
                    //　開始タグの場合
                    if(xmlTextReader.NodeType == XmlNodeType.Element)
                    {
                        // Elements are matched by name at any depth. A flag stays set until its
                        // end tag, and every text node met meanwhile is assigned to that field. An
                        // empty element (<Language />) has no end tag, so it sets no flag.
                        if(xmlTextReader.Name == ELEMENT_SETTINGS)
                        {
                            isSettings = true;
                        }
                        if(xmlTextReader.Name == ELEMENT_LANGUAGE)
                        {
                            isLanguage = !xmlTextReader.IsEmptyElement;
                        }
                        if(xmlTextReader.Name == ELEMENT_WRITINGMODEMSG)
                        {
                            isWritingModeMsg = !xmlTextReader.IsEmptyElement;
                        }
                        if(xmlTextReader.Name == ELEMENT_LASTSELECTEDDEVICE)
                        {
                            isLastSelectedDevice = !xmlTextReader.IsEmptyElement;
                        }
                        if(xmlTextReader.Name == ELEMENT_LASTSELECTEDTEMPLATE)
                        {
                            isLastSelectedTemplate = !xmlTextReader.IsEmptyElement;
                        }

                        //属性があるかどうか調べて処理する
                        if(xmlTextReader.MoveToFirstAttribute())
                        {
                            do
                            {
                                // isSettings is set above for this same element, so the Settings
                                // element's own version attribute is captured.
                                if(isSettings && xmlTextReader.Name == ATTRIBUTE_VERSION)
                                    version = xmlTextReader.Value;
                            }
                            while(xmlTextReader.MoveToNextAttribute());
                        }
                    }
                    //　テキストノードの場合
                    else if(xmlTextReader.NodeType == XmlNodeType.Text)
                    {
                        if(isLanguage)
                            language = xmlTextReader.Value;
                        if(isWritingModeMsg)
                            writingModeMsg = int.Parse(xmlTextReader.Value);
                        if(isLastSelectedDevice)
                            lastSelectedDevice = xmlTextReader.Value;
                        if(isLastSelectedTemplate)
                            lastSelectedTemplate = xmlTextReader.Value;
                    }
                    //　終了タグの場合
                    else if(xmlTextReader.NodeType == XmlNodeType.EndElement)
                    {
                        if(xmlTextReader.Name == ELEMENT_SETTINGS)
                        {
                            isSettings = false;
                        }
                        if(xmlTextReader.Name == ELEMENT_LANGUAGE)
                        {
                            isLanguage = false;
                        }
                        if(xmlTextReader.Name == ELEMENT_WRITINGMODEMSG)
                        {
                            isWritingModeMsg = false;
                        }
                        if(xmlTextReader.Name == ELEMENT_LASTSELECTEDDEVICE)
                        {
                            isLastSelectedDevice = false;
                        }
                        if(xmlTextReader.Name == ELEMENT_LASTSELECTEDTEMPLATE)
                        {
                            isLastSelectedTemplate = false;
                        }
                    }
                }
            }
            catch(XmlException e)
            {
                DebugLog.TraceErr(String.Format(@"{0} XmlException, {1}", className, e.ToString()));
            }
            finally
            {
                //XmlTextReaderを閉じる。これは必須
                xmlTextReader.Close();
            }

            return true;
        }

        /// <summary>
        /// The whole document is built in memory first, so the file is opened and truncated only
        /// after the XML is complete.
        /// </summary>
        public bool SaveSettings()
        {
            string myMethod = String.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            DebugLog.TraceDbg(myMethod);

            string settingFilePath = GetSettingFilePath();

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter wr = new XmlTextWriter(stringWriter);

            try
            {
                // START // <?xml version="1.0" encoding="utf-8" ?>
                wr.WriteProcessingInstruction("xml", "version='1.0' encoding='utf-8'");

                // START // <FTSWTool>
                wr.WriteStartElement(ELEMENT_FTSWTOOL);

                // Settings version="1.0.0.0"
                wr.WriteStartElement(ELEMENT_SETTINGS);
                // The constant currentVersion is written, never the version read by LoadSettings.
                wr.WriteAttributeString(ATTRIBUTE_VERSION, currentVersion);
                wr.WriteEndElement();

                // Language ja-JP
                wr.WriteStartElement(ELEMENT_LANGUAGE);
                wr.WriteString(language);
                wr.WriteEndElement();

                // WritingModeMsg 0 | 1
                wr.WriteStartElement(ELEMENT_WRITINGMODEMSG);
                wr.WriteString(writingModeMsg.ToString());
                wr.WriteEndElement();

                // LastSelectedDevice xxx
                wr.WriteStartElement(ELEMENT_LASTSELECTEDDEVICE);
                wr.WriteString(lastSelectedDevice);
                wr.WriteEndElement();

                // LastSelectedTemplate xxx
                wr.WriteStartElement(ELEMENT_LASTSELECTEDTEMPLATE);
                wr.WriteString(lastSelectedTemplate);
                wr.WriteEndElement();

                // END // </FTSWTool>
                wr.WriteEndElement();
            }
            catch (XmlException e)
            {
                DebugLog.TraceErr(String.Format(@"{0} XmlException, {1}", myMethod, e.ToString()));
            }
            finally
            {
                // Closing wr also closes stringWriter, but its ToString still returns the buffered
                // text used below.
                wr.Close();
            }

            try
            {
                // FileMode.Create creates the file or truncates an existing one. If opening fails,
                // the outer catch logs it and returns false.
                FileStream fileStream = new FileStream(settingFilePath, FileMode.Create);
                StreamWriter streamWriter = new StreamWriter(fileStream);
                try
                {
                    // StreamWriter's default encoding is UTF-8, matching the declaration written
                    // above.
                    streamWriter.Write(stringWriter.ToString());
                }
                catch(Exception e)
                {
                    DebugLog.TraceErr(String.Format(@"{0} Exception, {1}", myMethod, e.ToString()));
                    return false;
                }
                finally
                {
                    if(streamWriter != null)    streamWriter.Close();
                    if(fileStream != null)      fileStream.Close();
                }
            }
            catch
            {
                DebugLog.TraceErr(String.Format(@"{0} catch, save file", myMethod));
                return false;
            }

            return true;
        }

        public static Settings GetInstance()
        {
            return instance;
        }

        #endregion
    }
}
