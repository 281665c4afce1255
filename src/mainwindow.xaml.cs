/*
 * Converts a tool palette export file into a new XML file. The user picks a source, and a target
 * name is derived beside it. The OK handler then loads the source into one shared XmlDocument,
 * rewrites it in place with a fixed sequence of steps, and saves it. Those steps swap fixed id
 * values, rebuild one palette set element, rewrite resource and image sources, and finally rename
 * several element types throughout. Path_2015, Path_2018 and DependencyPath carry the chosen paths
 * between the event handlers and the steps.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Xml;
using Microsoft.Win32;
using System.IO;

namespace Import2015TP_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by every step of one conversion and kept across clicks; each Load in the OK
        /// handler replaces whatever content a previous run left.
        /// </summary>
        XmlDocument xDoc = new XmlDocument();

        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Reads the text of the DependentFilesPath child of the ToolPaletteExport root and treats
        /// it as relative to the source file's folder, overwriting the folder that browsing stored.
        /// It must run after Load and before ChangeImagePath, which puts the result in front of
        /// image paths.
        /// </summary>
        private void GetDepencyPath()
        {
            XmlElement element = xDoc.SelectSingleNode("/ToolPaletteExport/DependentFilesPath") as XmlElement;

            DependencyPath = System.IO.Path.GetDirectoryName(Path_2015) + @"\" + element.InnerText;
        }
        /// <summary>
        /// Source file path, kept in step with the source text box by the browse and text-changed
        /// handlers.
        /// </summary>
        private string Path_2015 { get; set; }
        /// <summary>
        /// Target path; the handlers set it together with the target box, and saving reads the box.
        /// </summary>
        private string Path_2018 { get; set; }
        private string DependencyPath { get; set; }
        /// <summary>
        /// Lets the user pick one .xtp or .xml source; FilterIndex is one-based, so .xtp is listed
        /// first. Confirming sets the source and a target beside it, e.g. C:\tp\pal.xtp gives
        /// C:\tp\pal_ZALDELIX2018F.xml; cancelling changes nothing.
        /// </summary>
        private void browse_2015_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = "c:\\";
            fileDialog.DefaultExt = ".xml";
            fileDialog.Filter = "(*.xtp)|*.xtp|(*.xml)|*.xml";
            fileDialog.FilterIndex = 1;
            fileDialog.RestoreDirectory = true;
            fileDialog.Multiselect = false;

            if (fileDialog.ShowDialog().Value)
            {
                Path_2015 = textBlock_2015.Text = fileDialog.FileName;
                var path = System.IO.Path.GetDirectoryName(fileDialog.FileName);
                var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileDialog.FileName);
                Path_2018 = textBlock_2018.Text = path + @"\" + fileNameWithoutExtension + "_ZALDELIX2018F.xml";
                DependencyPath = path + @"\";
            }
        }
        /// <summary>
        /// Lets the user choose another target name, starting from the current one; the paths
        /// change only when the dialog is confirmed.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.DefaultExt = ".xml";
            fileDialog.Filter = "(*.xml)|*.xml";
            fileDialog.FileName = textBlock_2018.Text;

            if (fileDialog.ShowDialog().Value)
            {
                Path_2018 = textBlock_2018.Text = fileDialog.FileName;
            }
        }
        /// <summary>
        /// Compares the idValue of every Source element exactly and case-sensitively with two fixed
        /// ids: the first is mapped to another id, the second is set to "{}", and any other value
        /// is left alone.
        /// </summary>
        private void ChangeBlockToolSourceIdValue()
        {
            if (xDoc == null)
            {
                return;
            }
            XmlNodeList sourceNodeList = xDoc.SelectNodes("//Source");
            foreach (var nodeItem in sourceNodeList)
            { 
                XmlElement element = nodeItem as XmlElement;
                if (element.GetAttribute("idValue") == "{31234C1F-B0B7-414F-9328-6027152F1CC8}")
                {
                    element.SetAttribute("idValue", "{F58BCB48-14EC-4531-B401-7DE9FDE5FEFE}");
                }
                else if (element.GetAttribute("idValue") == "{08FD3F47-F0A2-40F8-851E-7C070DF4DC83}")
                {
                    element.SetAttribute("idValue", "{}");
                }
            }
        }
        
        /// <summary>
        /// Maps each StockToolRef idValue found in one of three pairs of fixed ids to that pair's
        /// single new id, so both old values of a pair end up the same; unmatched values stay.
        /// </summary>
        private void ChangeStockToolRefNode()
        {
            XmlNodeList sourceNodeList = xDoc.SelectNodes("//StockToolRef");
            foreach (var nodeItem in sourceNodeList)
            {
                XmlElement element = nodeItem as XmlElement;
                var idValue = element.GetAttribute("idValue");
                if (idValue == "{37F33666-234B-4BF2-819C-6FC671028E97}" ||
                    idValue == "{C9AB9290-FC5A-458B-AEB4-BDF9BE6A5E55}")
                {
                    element.SetAttribute("idValue", "{EC9231ED-5A17-11E7-B72E-BC5FF42AC839}");
                }
                else if(idValue == "{9912387A-6FE1-4B44-BBBC-9933E7B8EB8A}" ||
                        idValue == "{AF0F641B-9CCE-4474-8582-EFE0A38410FC}")
                {
                    element.SetAttribute("idValue", "{EC923196-5A17-11E7-B72E-BC5FF42AC839}");
                }
                else if (idValue == "{844CAD0E-E5CA-4F4B-9148-7BA89496E465}" ||
                        idValue == "{2AE7120B-CEE4-47A5-9B50-EF9F3ADE24AC}")
                {
                    element.SetAttribute("idValue", "{EC922FCE-5A17-11E7-B72E-BC5FF42AC839}");
                }
            }
        }
        /// <summary>
        /// Rebuilds only the first EvnoTecPaletteSet element as a CZdUiPaletteSet under the first
        /// PaletteSetUI element, taking attribute values by position and not copying its child
        /// nodes.
        /// </summary>
        private void ReplaceEvnoTecPaletteSetNode()
        {
            if (xDoc == null)
            {
                return;
            }
            XmlNode oldNode = xDoc.SelectSingleNode("//EvnoTecPaletteSet");
            XmlElement oldElement = oldNode as XmlElement;
            if (oldElement != null)
            {
                XmlAttributeCollection attributeCollection = oldElement.Attributes;
                List<string> attributeValues = new List<string>();
                int attrNum = attributeCollection.Count;
                for (int i = 0; i < attrNum; i++)
                {
                    XmlNode attr = attributeCollection.Item(i);
                    attributeValues.Add(attr.Value);
                    Console.Write(attr.Value);
                }
                // The i-th old value goes to the i-th name here, whatever the old attribute was
                // called: old attributes with values x, y, ... give ActivePaletteIndex=x,
                // TitleBarLocation=y and so on. Values past the seventh are dropped, and with
                // fewer than seven the indexing throws, which the OK handler reports.
                List<string> changedAttributeNames = new List<string>() { "ActivePaletteIndex", "TitleBarLocation", "AutoRollup", "Name", "Style", "Opacity", "Visible"  };

                XmlElement newElement = xDoc.CreateElement("CZdUiPaletteSet");
                for (int i = 0; i < changedAttributeNames.Count; i++)
                {
                    newElement.SetAttribute(changedAttributeNames[i], attributeValues[i]);
                }
                // RolloverOpacity has no counterpart among the old values, so it gets a fixed one.
                newElement.SetAttribute("RolloverOpacity", "100");
                var root = xDoc.SelectSingleNode("//PaletteSetUI");

                // ReplaceChild needs oldElement to be a direct child of that first PaletteSetUI;
                // otherwise it throws and the OK handler reports the error.
                root.ReplaceChild(newElement, oldElement);
            }
        }
        /// <summary>
        /// Like the StockToolRef step, maps two pairs of fixed ShapePackage ids to one new id each;
        /// other values stay.
        /// </summary>
        private void ChangeShapeNode()
        {
            XmlNodeList sourceNodeList = xDoc.SelectNodes("//ShapePackage");
            foreach (var nodeItem in sourceNodeList)
            {
                XmlElement element = nodeItem as XmlElement;
                if (element == null)
                    continue;
                var idValue = element.GetAttribute("idValue");

                if (idValue == "{EAE3FEEF-CF89-4116-B601-9B92F1276209}" ||
                    idValue == "{4AFD3A7B-127C-468D-9DAD-D6D948BA8615}")
                {
                    element.SetAttribute("idValue", "{815C1399-1464-4253-A086-F76ACB94D482}");
                }
                else if (idValue == "{CF07184C-7C8B-4DD6-8603-CE85F9BA41E6}" ||
                        idValue == "{1C0B9364-5C7A-4DAC-B6B1-E9CEF007A433}")
                {
                    element.SetAttribute("idValue", "{C10C6D1E-C810-484f-9FF9-9A743A8C7E74}");
                }
            }
        }
        /// <summary>
        /// Points ItemName and Image elements whose src is exactly ZwMiLTUiRes.dll at
        /// ZrxToolPaletteRes.dll; the XPath filter does the matching. The new name does not start
        /// with "Image", so the later image-path step leaves it unchanged.
        /// </summary>
        private void ChangeResDllName()
        {
            XmlNodeList itemNameNodeList = xDoc.SelectNodes("//ItemName[@src='ZwMiLTUiRes.dll']");
            foreach (var itemName in itemNameNodeList)
            {
                XmlElement element = itemName as XmlElement;
                if (element == null)
                    continue;

                element.SetAttribute("src", "ZrxToolPaletteRes.dll");
            }

            XmlNodeList imageNodeList = xDoc.SelectNodes("//Image[@src='ZwMiLTUiRes.dll']");
            foreach (var imageName in imageNodeList)
            {
                XmlElement element = imageName as XmlElement;
                if (element == null)
                    continue;

                element.SetAttribute("src", "ZrxToolPaletteRes.dll");
            }
        }

        private void ChangeImagePath()
        {
            // Only Image elements that carry a cx attribute are visited, whatever their src.
            XmlNodeList imageNodeList = xDoc.SelectNodes("//Image[@cx]");
            foreach (var imageName in imageNodeList)
            {
                XmlElement element = imageName as XmlElement;
                if (element == null)
                    continue;
                var src = element.GetAttribute("src");
                // Only a src that starts with "Image" gets the dependency folder in front.
                // Example: source folder C:\tp, DependentFilesPath "deps", src "Image\a.bmp"
                // becomes "C:\tp\deps\Image\a.bmp".
                var newPath = src.StartsWith("Image") ? DependencyPath + "\\" + src : src;
                if (newPath != null)
                {
                    element.SetAttribute("src", newPath);
                }
            }
        }
        /// <summary>
        /// Copies oldNode's children as serialized XML, which is parsed again into newNode, then
        /// copies each attribute by name and puts newNode in oldNode's place under root, the old
        /// node's parent. A null parent, as for the document element whose parent is the document
        /// itself, skips the swap, so the root element keeps its name.
        /// </summary>
        private void ReplaceOneNode(XmlElement root, XmlElement newNode, XmlElement oldNode)
        {
            if (root == null || newNode == null || oldNode == null)
                return;

            newNode.InnerXml = oldNode.InnerXml;

            XmlAttributeCollection attributeCollection = oldNode.Attributes;

            int attrNum = attributeCollection.Count;
            for (int j = 0; j < attrNum; j++)
            {
                XmlAttribute attr = attributeCollection[j];
                newNode.SetAttribute(attr.Name, attr.Value);
            }

            root.ReplaceChild(newNode, oldNode);
        }
        private void ReplaceAllNode(string oldNodeName, string newNodeName)
        {
            // Every element with this name anywhere in the document is replaced in place under its
            // own parent, keeping its content and attributes. Count reads the whole list before any
            // change, and walking it from the end renames a nested element before the copy of its
            // ancestor's content is taken.
            XmlNodeList palList = xDoc.SelectNodes("//" + oldNodeName);
            for (int i = palList.Count - 1; i >= 0; i--)
            {
                XmlElement element = palList[i] as XmlElement;
                if (element == null)
                    continue;

                XmlElement oldParent = element.ParentNode as XmlElement;
                XmlElement node = xDoc.CreateElement(newNodeName);
                ReplaceOneNode(oldParent, node, element);
            }
        }
        /// <summary>
        /// Renames element types in a fixed sequence; each pass searches the whole document again,
        /// so it also finds elements copied in by earlier passes.
        /// </summary>
        private void ChangeANode2ZNode()
        {
            ReplaceAllNode("CAdUiPalette", "CZdUiPalette");
            ReplaceAllNode("AcRxClassInfo", "ZcRxClassInfo"); 
            ReplaceAllNode("AcCmColor", "ZcCmColor"); 
            ReplaceAllNode("CAdUiPaletteSet", "CZdUiPaletteSet");
            ReplaceAllNode("CAcTcUiToolPalette", "CZcTcUiToolPalette");
            ReplaceAllNode("CAdUiDockControlBar", "CZdUiDockControlBar");
            ReplaceAllNode("CAdUiPaletteSet", "CZdUiPaletteSet");
        }
        private void OKBTN_Click(object sender, RoutedEventArgs e)
        {
            if (Path_2015 == null || Path_2018 == null || Path_2015.Length <= 0 || Path_2018.Length <= 0)
            {
                MessageBox.Show("Path is empty!");
                return;
            }
            // Clearing the resolver keeps Load from fetching external DTDs or entities that the
            // file refers to.
            xDoc.XmlResolver = null;
            // A file that is missing or can't be read or converted, or a target that can't be
            // written, is reported here and the window stays open.
            try
            {
                // The order matters: GetDepencyPath needs the loaded document and must come before
                // ChangeImagePath, and the renaming pass runs last on the already rewritten
                // document.
                xDoc.Load(Path_2015);
                GetDepencyPath();
                ChangeBlockToolSourceIdValue();
                ChangeStockToolRefNode();
                ReplaceEvnoTecPaletteSetNode();
                ChangeShapeNode();
                ChangeResDllName();
                ChangeImagePath();
                ChangeANode2ZNode();

                // The file is written to the target box's current text.
                String newFileName = textBlock_2018.Text;
                xDoc.Save(newFileName);
                MessageBox.Show("Convert to 2018 format succeed!", "Info");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
        }
        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            this.Close(); 
        }

        private void OnTextBoxt2015Changed(object sender, TextChangedEventArgs e)
        {
            Path_2015 = textBlock_2015.Text;
            // Short text such as a drive root "C:\" is ignored, so the target is only derived from
            // a longer path. Example: "D:\in\pal.xtp" gives "D:\in\pal_ZALDELIX2018F.xml".
            // Text with a character no path may hold, such as a pasted path in quotes, is ignored
            // too, as the Path methods below throw on it.
            if (Path_2015.Length <= 3 || Path_2015.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
            {
                return;  
            }
            // GetFileNameWithoutExtension drops only the last extension, so "a.b.xtp" yields
            // "a.b".
            var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(Path_2015);
            var path = System.IO.Path.GetDirectoryName(Path_2015);
            Path_2018 =  textBlock_2018.Text = path + @"\" + fileNameWithoutExtension + "_ZALDELIX2018F.xml";
            textBlock_2018.Text = Path_2018;
        }
    }
}
