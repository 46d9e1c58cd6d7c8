using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace FTSWTool
{
    // 再利用ショートカットキー
    class TemplateShortCut
    {
        // HIDキーボードページ、HIDコンシューマページ
        public byte page = Common.USAGEPAGE_KBD;

        // 押下したタイミングで検出(01)、離したタイミングで検出(02)
        public byte type = 0;

        // 修飾キー
        public byte modifierKeys = 0;

        // キー情報
        public List<byte> keyCodeList = new List<byte>();

        // 引数受領のコピーコンストラクタ
        public void CopyTemplateShortCut(TemplateShortCut srcTemplateShortCut)
        {
            // srcTemplateShortCut must not be null. The codes are copied one by one so this
            // instance keeps its own list.
            this.page = srcTemplateShortCut.page;
            this.type = srcTemplateShortCut.type;
            this.modifierKeys = srcTemplateShortCut.modifierKeys;
            // Cleared first so codes from the previous value do not remain.
            this.keyCodeList.Clear();
            foreach (byte keyCode in srcTemplateShortCut.keyCodeList)
            {
                this.keyCodeList.Add(keyCode);
            }
        }

        // 比較
        public bool EqualTemplateShortCut(TemplateShortCut templateShortCut)
        {
            // ページ：相違
            if (this.page != templateShortCut.page)
            {
                return false;
            }

            // タイプ：相違
            if (this.type != templateShortCut.type)
            {
                return false;
            }

            // 修飾キー：相違
            if (this.modifierKeys != templateShortCut.modifierKeys)
            {
                return false;
            }
            
            // キーコードリスト数：相違
            if(this.keyCodeList.Count != templateShortCut.keyCodeList.Count)
            {
                // The counts must match before the loop, which only checks that every code of the
                // other shortcut appears in this one.
                return false;
            }

            // キーコードリストの一致確認
            foreach (byte keyCode in templateShortCut.keyCodeList)
            {
                // Only count and membership are checked, so order does not matter: [0x04, 0x05]
                // equals [0x05, 0x04]. With repeated codes, [0x04, 0x04, 0x05] also equals [0x04,
                // 0x05, 0x05].
                if (!this.keyCodeList.Contains(keyCode))
                {
                    return false;
                }
            }

            return true;
        }

        // ショートカットキーのクリア
        public void ClearTemplateShortCut()
        {
            // Restores the same values as the field initializers, so a cleared shortcut compares
            // equal to a new one.
            this.page = Common.USAGEPAGE_KBD;
            this.type = 0;
            this.modifierKeys = 0;
            this.keyCodeList.Clear();
        }

        // ショートカットキー情報の有無確認
        public bool ContainShortCutInfo()
        {
            // Page and type are ignored here; a shortcut holding only modifiers still counts as
            // set.
            return (this.modifierKeys != 0) || (this.keyCodeList.Count > 0);
        }
    }

    // 再利用ボタン
    class TemplateButton
    {
        // HIDボタンID
        public byte id = 0;

        // ショートカットキー情報
        public TemplateShortCut shortCut = new TemplateShortCut();

        // 引数受領のコピーコンストラクタ
        public void CopyTemplateButton(TemplateButton srcTemplateButton)
        {
            // The shortcut is copied into this button's own object rather than shared, so later
            // changes to the source do not reach this button.
            this.id = srcTemplateButton.id;
            this.shortCut.CopyTemplateShortCut(srcTemplateButton.shortCut);
        }

        // 比較
        public bool EqualTemplateButton(TemplateButton templateButton)
        {
            // ID：相違
            if (this.id != templateButton.id)
            {
                // Buttons are equal only when both the id and the whole shortcut, including page
                // and type, match.
                return false;
            }

            // ショートカットキー：相違
            if (!this.shortCut.EqualTemplateShortCut(templateButton.shortCut))
            {
                return false;
            }

            return true;
        }
    }

    // 再利用デバイス
    class TemplateDevice
    {
        // デバイス名称
        public string name = string.Empty;

        // デフォルトUSBモード : キーボード(0x18)、ベンダー(0x08)
        public byte defaultUsbMode = 0;

        // ボタン情報
        public List<TemplateButton> buttonList = new List<TemplateButton>();

        // ボタンIDでソート
        public void SortTemplateButtonList()
        {
            // List.Sort is not stable, so buttons sharing an id may end up in either order.
            buttonList.Sort((a, b) => a.id.CompareTo(b.id));
        }

        // 引数受領のコピーコンストラクタ
        public void CopyTemplateDevice(TemplateDevice srcTemplateDevice)
        {
            this.name = srcTemplateDevice.name;
            this.defaultUsbMode = srcTemplateDevice.defaultUsbMode;
            // Each button is a new object, so the copy shares no button or shortcut with the
            // source.
            this.buttonList.Clear();
            foreach (TemplateButton srcTemplateButton in srcTemplateDevice.buttonList)
            {
                TemplateButton templateButton = new TemplateButton();
                templateButton.CopyTemplateButton(srcTemplateButton);
                this.buttonList.Add(templateButton);
            }
        }

        // 比較
        public bool EqualTemplateDevice(TemplateDevice templateDevice)
        {
            // 名称、デフォルトUSBモード、ボタン数：相違
            if (this.name != templateDevice.name || this.defaultUsbMode != templateDevice.defaultUsbMode
             || this.buttonList.Count != templateDevice.buttonList.Count)
            {
                return false;
            }

            // Both lists are kept sorted by id, so buttons are compared position by position.
            for (int i = 0; i < this.buttonList.Count; i++)
            {
                if (!this.buttonList[i].EqualTemplateButton(templateDevice.buttonList[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }

    // テンプレート
    class Template
    {
        private static readonly string className = "Template";

        // The default template has no file; this is its title.
        public static readonly string DEFAULT_TITLE = "Default";

        // テンプレートファイル XML タグ情報
        private static readonly string ELEMENT_FTSWTOOL = "FTSWTool";
        private static readonly string ELEMENT_TEMPLATE = "Template";
        private static readonly string ELEMENT_CURRENTDEVICE = "CurrentDevice";
        private static readonly string ELEMENT_DEVICE = "Device";
        private static readonly string ELEMENT_BUTTON = "Button";
        private static readonly string ELEMENT_KEYCODE = "KeyCode";

        // テンプレートファイル XML 属性情報
        private static readonly string ATTRIBUTE_VERSION = "version";
        private static readonly string ATTRIBUTE_NAME = "name";
        private static readonly string ATTRIBUTE_DEFAULTUSBMODE = "defaultUsbMode";
        private static readonly string ATTRIBUTE_ID = "id";
        private static readonly string ATTRIBUTE_PAGE = "page";
        private static readonly string ATTRIBUTE_TYPE = "type";
        private static readonly string ATTRIBUTE_MODIFIERKEYS = "modifierKeys";

        private static readonly string currentVersion = "1.0.0.0";

        // テンプレートファイルパス
        public string filePath = string.Empty;

        // デフォルトテンプレート
        public bool isDefault = false;

        // 作成時のデバイス名称
        public string currentDevice = string.Empty;

        // デバイス情報
        public List<TemplateDevice> deviceList = new List<TemplateDevice>();

        // タイトルの取得
        public string GetTitle()
        {
            if (isDefault)
            {
                return DEFAULT_TITLE;
            }
            // The title is the file name without extension, so "Template/Work.xml" gives "Work",
            // and an empty filePath gives an empty title.
            return Path.GetFileNameWithoutExtension(filePath);
        }

        // 引数受領のコピーコンストラクタ
        public void CopyTemplate(Template srcTemplate)
        {
            // filePath and isDefault are copied too. Callers that store the copy set them
            // afterwards.
            this.filePath = srcTemplate.filePath;
            this.isDefault = srcTemplate.isDefault;
            this.currentDevice = srcTemplate.currentDevice;
            this.deviceList.Clear();
            foreach (TemplateDevice srcTemplateDevice in srcTemplate.deviceList)
            {
                TemplateDevice templateDevice = new TemplateDevice();
                templateDevice.CopyTemplateDevice(srcTemplateDevice);
                this.deviceList.Add(templateDevice);
            }
        }

        // 比較 : デバイス、モード、ボタンが同じか
        public bool EqualTemplate(Template template)
        {
            // filePath, isDefault and currentDevice are not compared. Devices are matched by name
            // rather than position, so the order of deviceList does not matter. With repeated
            // names, the first match is used.
            if (this.deviceList.Count != template.deviceList.Count)
            {
                return false;
            }

            foreach (TemplateDevice templateDevice in this.deviceList)
            {
                TemplateDevice otherTemplateDevice = template.GetTemplateDevice(templateDevice.name);
                if (otherTemplateDevice == null || !templateDevice.EqualTemplateDevice(otherTemplateDevice))
                {
                    return false;
                }
            }

            return true;
        }

        // デバイス情報の取得
        public TemplateDevice GetTemplateDevice(string name)
        {
            foreach (TemplateDevice templateDevice in deviceList)
            {
                // Ordinal, case-sensitive match.
                if (templateDevice.name == name)
                {
                    return templateDevice;
                }
            }
            return null;
        }

        // テンプレートファイルの読込
        public bool LoadTemplate()
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, filePath));

            // A missing file returns false and leaves the loaded data as it was.
            if (!File.Exists(filePath))
            {
                DebugLog.TraceErr(String.Format("{0} Not exist {1}", myMethod, filePath));
                return false;
            }

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Returning inside the using block still disposes the stream.
                    return LoadTemplate(fileStream);
                }
            }
            catch (IOException e)
            {
                DebugLog.TraceErr(String.Format("{0} IOException, {1}", myMethod, e.ToString()));
                return false;
            }
        }

        // テンプレートの読込 : ストリームから
        public bool LoadTemplate(Stream stream)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            XmlTextReader xmlTextReader = new XmlTextReader(stream);
            // A DOCTYPE then raises XmlException, which is caught below, so the load fails.
            xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;

            // Parser state. isCurrentDevice and isKeyCode are true only between the start and end
            // tags of those elements, so text elsewhere is ignored.
            bool isTemplate = false;
            bool isCurrentDevice = false;
            bool isKeyCode = false;
            // Results go into locals and reach the fields only after a successful read, so a
            // failed load changes nothing.
            string readCurrentDevice = string.Empty;
            List<TemplateDevice> readDeviceList = new List<TemplateDevice>();
            TemplateDevice templateDevice = null;
            TemplateButton templateButton = null;

            try
            {
                while (xmlTextReader.Read())
                {
                    //　開始タグの場合
                    if (xmlTextReader.NodeType == XmlNodeType.Element)
                    {
                        string elementName = xmlTextReader.Name;
                        // An empty element such as <CurrentDevice/> has no EndElement node. Its
                        // flag must stay false, or the next text node would be taken as its value.
                        bool isEmptyElement = xmlTextReader.IsEmptyElement;
                        if (elementName == ELEMENT_TEMPLATE)
                        {
                            // The root element is not checked. An element named Template anywhere
                            // in the stream marks it as a template.
                            isTemplate = true;
                        }
                        else if (isTemplate && elementName == ELEMENT_CURRENTDEVICE)
                        {
                            isCurrentDevice = !isEmptyElement;
                        }
                        else if (isTemplate && elementName == ELEMENT_DEVICE)
                        {
                            templateDevice = new TemplateDevice();
                            // A missing name becomes an empty string, but a missing defaultUsbMode
                            // makes byte.Parse throw and the load fail.
                            templateDevice.name = xmlTextReader.GetAttribute(ATTRIBUTE_NAME) ?? string.Empty;
                            templateDevice.defaultUsbMode = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_DEFAULTUSBMODE));
                            readDeviceList.Add(templateDevice);
                        }
                        else if (templateDevice != null && elementName == ELEMENT_BUTTON)
                        {
                            templateButton = new TemplateButton();
                            // Values are decimal: "24" parses, while "0x18" fails with
                            // FormatException and "256" with OverflowException.
                            templateButton.id = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_ID));
                            templateButton.shortCut.page = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_PAGE));
                            templateButton.shortCut.type = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_TYPE));
                            templateButton.shortCut.modifierKeys = byte.Parse(xmlTextReader.GetAttribute(ATTRIBUTE_MODIFIERKEYS));
                            // The button is added before its KeyCode elements are read. The codes
                            // reach it through templateButton.
                            templateDevice.buttonList.Add(templateButton);
                        }
                        else if (templateButton != null && elementName == ELEMENT_KEYCODE)
                        {
                            isKeyCode = !isEmptyElement;
                        }
                    }
                    //　テキストノードの場合
                    else if (xmlTextReader.NodeType == XmlNodeType.Text)
                    {
                        if (isCurrentDevice)
                        {
                            readCurrentDevice = xmlTextReader.Value;
                        }
                        if (isKeyCode)
                        {
                            // One byte per KeyCode element, kept in file order.
                            templateButton.shortCut.keyCodeList.Add(byte.Parse(xmlTextReader.Value));
                        }
                    }
                    //　終了タグの場合
                    else if (xmlTextReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (xmlTextReader.Name == ELEMENT_CURRENTDEVICE)
                        {
                            isCurrentDevice = false;
                        }
                        else if (xmlTextReader.Name == ELEMENT_KEYCODE)
                        {
                            isKeyCode = false;
                        }
                        else if (xmlTextReader.Name == ELEMENT_BUTTON)
                        {
                            templateButton = null;
                        }
                        else if (xmlTextReader.Name == ELEMENT_DEVICE)
                        {
                            // Each device's buttons are sorted by id as it closes, which
                            // EqualTemplateDevice relies on. A Device element outside any Template
                            // leaves templateDevice null here; the resulting exception is caught
                            // below and the load fails.
                            templateDevice.SortTemplateButtonList();
                            templateDevice = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // XmlException for broken XML; FormatException, OverflowException or
                // ArgumentNullException for a missing or bad number.
                DebugLog.TraceErr(String.Format("{0} {1}", myMethod, e.ToString()));
                return false;
            }
            finally
            {
                xmlTextReader.Close();
            }

            // Well-formed XML without a Template element is still rejected.
            if (!isTemplate)
            {
                DebugLog.TraceErr(String.Format("{0} Not a template", myMethod));
                return false;
            }

            this.currentDevice = readCurrentDevice;
            // The device list is replaced, not merged.
            this.deviceList = readDeviceList;
            return true;
        }

        // テンプレートファイルの保存
        public bool SaveTemplate()
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, filePath));

            // The XML is built in memory first, so an exception while building it leaves the
            // existing file untouched.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter wr = new XmlTextWriter(stringWriter);
            wr.Formatting = Formatting.Indented;

            try
            {
                // Written by hand because WriteStartDocument is not used. utf-8 matches the
                // encoding File.WriteAllText uses by default, not the utf-16 of the StringWriter.
                wr.WriteProcessingInstruction("xml", "version='1.0' encoding='utf-8'");

                // <FTSWTool><Template version="1.0.0.0">
                wr.WriteStartElement(ELEMENT_FTSWTOOL);
                wr.WriteStartElement(ELEMENT_TEMPLATE);
                wr.WriteAttributeString(ATTRIBUTE_VERSION, currentVersion);

                wr.WriteStartElement(ELEMENT_CURRENTDEVICE);
                wr.WriteString(currentDevice);
                wr.WriteEndElement();

                foreach (TemplateDevice templateDevice in deviceList)
                {
                    // <Device name="RS28H" defaultUsbMode="24">
                    wr.WriteStartElement(ELEMENT_DEVICE);
                    wr.WriteAttributeString(ATTRIBUTE_NAME, templateDevice.name);
                    // Written in decimal to match byte.Parse on load, so 0x18 is saved as "24".
                    wr.WriteAttributeString(ATTRIBUTE_DEFAULTUSBMODE, templateDevice.defaultUsbMode.ToString());
                    foreach (TemplateButton templateButton in templateDevice.buttonList)
                    {
                        // <Button id="0" page="7" type="1" modifierKeys="0"><KeyCode>4</KeyCode></Button>
                        wr.WriteStartElement(ELEMENT_BUTTON);
                        wr.WriteAttributeString(ATTRIBUTE_ID, templateButton.id.ToString());
                        wr.WriteAttributeString(ATTRIBUTE_PAGE, templateButton.shortCut.page.ToString());
                        wr.WriteAttributeString(ATTRIBUTE_TYPE, templateButton.shortCut.type.ToString());
                        wr.WriteAttributeString(ATTRIBUTE_MODIFIERKEYS, templateButton.shortCut.modifierKeys.ToString());
                        foreach (byte keyCode in templateButton.shortCut.keyCodeList)
                        {
                            // One KeyCode element per code, in list order.
                            wr.WriteElementString(ELEMENT_KEYCODE, keyCode.ToString());
                        }
                        wr.WriteEndElement();
                    }
                    wr.WriteEndElement();
                }

                // </Template></FTSWTool>
                wr.WriteEndElement();
                wr.WriteEndElement();
            }
            finally
            {
                wr.Close();
            }

            try
            {
                // Overwrites any existing file. Any failure here returns false.
                File.WriteAllText(filePath, stringWriter.ToString());
            }
            catch (Exception e)
            {
                DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, e.ToString()));
                return false;
            }

            return true;
        }
    }

    // テンプレートリスト
    class TemplateList
    {
        private static readonly string className = "TemplateList";

        // テンプレートフォルダ名称
        private readonly string TEMPLATE_DIRNAME = "Template";

        // テンプレートファイル拡張子
        private readonly string TEMPLATE_EXTENSION = ".xml";

        // デフォルトテンプレート
        private Template defaultTemplate = null;

        // 保存済みテンプレート : タイトル順
        private List<Template> templateList = new List<Template>();

        // テンプレートリストの初期化
        public bool Initialize()
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(myMethod);

            // Cleared first, so after a failed Initialize GetDefaultTemplate returns null and no
            // stale templates remain.
            defaultTemplate = null;
            templateList.Clear();

            string templateDirPath = GetTemplateDirPath();
            try
            {
                if (!Directory.Exists(templateDirPath))
                {
                    Directory.CreateDirectory(templateDirPath);
                }
            }
            catch (Exception e)
            {
                DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, e.ToString()));
                return false;
            }

            // デフォルトテンプレートの読込
            Template template = new Template();
            // The default template comes from embedded resource bytes and has no file path. If it
            // fails to load, the whole initialisation fails.
            if (!template.LoadTemplate(new MemoryStream(Properties.Resources.DefaultTemplate)))
            {
                DebugLog.TraceErr(String.Format("{0} Failed to load default template", myMethod));
                return false;
            }
            template.isDefault = true;
            defaultTemplate = template;

            // 保存済みテンプレートの読込 : 読めないファイルは読み飛ばす
            foreach (string filePath in Directory.GetFiles(templateDirPath, "*" + TEMPLATE_EXTENSION))
            {
                template = new Template();
                template.filePath = filePath;
                if (!template.LoadTemplate())
                {
                    DebugLog.TraceErr(String.Format("{0} Skip {1}", myMethod, filePath));
                    continue;
                }
                templateList.Add(template);
            }
            // Keeps the list in title order, as GetTemplateTitleList returns it.
            SortTemplateList();

            return true;
        }

        public Template GetDefaultTemplate()
        {
            return defaultTemplate;
        }

        // タイトルでテンプレートを取得 : なければ null
        public Template GetTemplate(string title)
        {
            // The default is checked first, so a saved file whose title is "Default" is never
            // returned here.
            if (defaultTemplate != null && defaultTemplate.GetTitle() == title)
            {
                return defaultTemplate;
            }
            // Find returns null when no saved template has the title.
            return templateList.Find(template => template.GetTitle() == title);
        }

        // デバイスのテンプレートタイトル一覧 : デフォルトが先頭
        public List<string> GetTemplateTitleList(string deviceName)
        {
            List<string> titleList = new List<string>();
            if (defaultTemplate != null)
            {
                titleList.Add(defaultTemplate.GetTitle());
            }
            foreach (Template template in templateList)
            {
                // Only templates whose currentDevice matches exactly are listed after the default.
                if (template.currentDevice == deviceName)
                {
                    titleList.Add(template.GetTitle());
                }
            }
            return titleList;
        }

        public string GetTemplateDirPath()
        {
            return Path.Combine(Application.StartupPath, TEMPLATE_DIRNAME);
        }

        // 保存済みテンプレートにタイトルがあるか
        public bool ContainTemplateTitle(string title)
        {
            // Only saved templates are searched. The default title is rejected by
            // DisableSetTemplateTitle instead.
            return templateList.Exists(template => template.GetTitle() == title);
        }

        // 使用できないタイトルか
        public bool DisableSetTemplateTitle(string title)
        {
            // title must not be null.
            if (title.Length <= 0)
            {
                return true;
            }
            // These titles are reserved, so a saved template cannot be confused with the default
            // or with the IDS_Curret_Device entry.
            if (title == Template.DEFAULT_TITLE || title == Localize.GetString("IDS_Curret_Device"))
            {
                return true;
            }
            // The title becomes a file name, so a title such as "a/b" is rejected.
            if (title.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return true;
            }
            return false;
        }

        // テンプレートの追加 : <フォルダ>/<タイトル>.xml に保存
        public bool AddTemplate(Template template, string title)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, title));

            Template newTemplate = new Template();
            // A copy is stored, so later edits to the caller's working template do not reach the
            // list. isDefault is cleared so a copy of the default can be saved.
            newTemplate.CopyTemplate(template);
            newTemplate.isDefault = false;
            // SaveTemplate overwrites a file with the same name. Check ContainTemplateTitle first,
            // or the list ends up with two entries for one title.
            newTemplate.filePath = Path.Combine(GetTemplateDirPath(), title + TEMPLATE_EXTENSION);
            if (!newTemplate.SaveTemplate())
            {
                DebugLog.TraceErr(String.Format("{0} Failed to save template", myMethod));
                return false;
            }

            // Added only after the file is written.
            templateList.Add(newTemplate);
            SortTemplateList();
            return true;
        }

        // 作業中テンプレートで同じタイトルのテンプレートを上書き
        public bool OverWriteTemplate(Template template)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(myMethod);

            Template savedTemplate = GetTemplate(template.GetTitle());
            // The default template has no file and cannot be overwritten.
            if (savedTemplate == null || savedTemplate.isDefault)
            {
                DebugLog.TraceErr(String.Format("{0} Not found template {1}", myMethod, template.GetTitle()));
                return false;
            }

            Template newTemplate = new Template();
            newTemplate.CopyTemplate(template);
            // The saved file's path is kept, so the same file is rewritten.
            newTemplate.filePath = savedTemplate.filePath;
            if (!newTemplate.SaveTemplate())
            {
                DebugLog.TraceErr(String.Format("{0} Failed to save template", myMethod));
                return false;
            }

            // Copied into the existing object only after saving succeeds, so anyone holding that
            // object sees the new data.
            savedTemplate.CopyTemplate(newTemplate);
            return true;
        }

        // テンプレートの削除 : ファイルとリスト
        public bool RemoveTemplate(string title)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, title));

            Template template = GetTemplate(title);
            // The default template cannot be removed.
            if (template == null || template.isDefault)
            {
                return false;
            }

            try
            {
                File.Delete(template.filePath);
            }
            catch (Exception e)
            {
                DebugLog.TraceErr(String.Format("{0} Exception, {1}", myMethod, e.ToString()));
                return false;
            }

            // Removed from the list only after File.Delete succeeds. File.Delete does not throw
            // for a file that is already gone, so such an entry is still removed.
            templateList.Remove(template);
            return true;
        }

        private void SortTemplateList()
        {
            // Current culture, case ignored: "apple" sorts before "Banana".
            templateList.Sort((a, b) => String.Compare(a.GetTitle(), b.GetTitle(), StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
