/*
 * Description of one soft-keyboard key, built either from the attributes of an XML key node or
 * from a bare scan code. Numeric attributes are parsed as hexadecimal, except AppEvent, which is
 * decimal; string attributes are stored as given. Attribute names that match no case are ignored,
 * and an empty numeric attribute leaves that field at 0. Only ApplicationEvent, PrePend,
 * OutputNumLock, OutputString, ScanCode, State and VirtualKeyCode can be changed after
 * construction; the other properties reflect only the XML.
 */
namespace Tablet.SoftKeyboard.BusinessLogic {
    using System;
    using System.Drawing;
    using System.Xml;

    using Win32Api;	

    /// <summary>
    /// Summary description for Key.
    /// </summary>
    public class Key {

        /*************************
         * Constructor
         ************************/
        public Key(XmlNode keyDefinitionNodes) {
            // Every field not named by an attribute keeps its initializer: "" for strings, 0 for
            // numbers, None for ApplicationEvent.
            ExtractKeyDefinition(keyDefinitionNodes);
        }

        /// <summary>
        /// Only the scan code is set; label, icon, virtual key and all other fields keep their
        /// defaults.
        /// </summary>
        public Key(long keyScanCode) {
            scanCode = keyScanCode;
        }

        private void ExtractKeyDefinition (XmlNode keyNode) {
            // XmlNode.Attributes is null for nodes that are not elements, so the node must be an
            // element. A malformed number makes Convert throw FormatException and abandons the
            // remaining attributes.
            foreach (XmlAttribute attribute in keyNode.Attributes) {
                switch(attribute.LocalName) {
                    case "ScanCode":
                        if (attribute.Value.Length > 0) {
                            // Base 16: "4B" gives 75, and "E01D" gives 57373.
                            scanCode = Convert.ToInt64(attribute.Value, 16);
                        }
                        break;
                    case "PrePendId":
                        prependId = attribute.Value;
                        break;

                    case "LabelId":
                        label = attribute.Value;
                        break;

                    case "IconId":
                        icon = attribute.Value;
                        break;

                    case "InvIconId":
                        inverseIcon = attribute.Value;
                        break;

                    case "TooltipId":
                        tooltip = attribute.Value;
                        break;

                    case "KeyName":
                        keyName = attribute.Value;
                        break;

                    case "VKCode":
                        if (attribute.Value.Length > 0) {
                            virtualKeyCode = Convert.ToInt32(attribute.Value, 16);
                        }
                        break;

                    case "DisplayString":
                        customString = attribute.Value;
                        break;

                    case "GeoCode":
                        if (attribute.Value.Length > 0) {
                            geographyCode = Convert.ToUInt32(attribute.Value, 16);          
                        }
                        break;

                    case "AppEvent":
                        if (attribute.Value.Length > 0) {
                            // Decimal, unlike the other numeric attributes: "2" gives
                            // ApplicationEventType value 2. The cast does not check that the value
                            // is a defined member.
                            applicationEvent = (ApplicationEventType)(Convert.ToInt32(attribute.Value));
                        }
                        break;

                    case "NumLock":
                        if (attribute.Value.Length > 0) {
                            // Parsed as a 32-bit value and then widened into the long field, so
                            // "FF" gives 255.
                            numLock = Convert.ToInt32(attribute.Value, 16);          
                        }
                        break;

                }
            }

        }            
        /// <summary>
        /// Never set by either constructor, so it holds its type's default until the State setter
        /// is used.
        /// </summary>
        private KeyState state;

        /*************************
         * ApplicationEvent Property
         ************************/
        private ApplicationEventType applicationEvent = ApplicationEventType.None;
        public ApplicationEventType ApplicationEvent{
            get { return applicationEvent;}
            set {applicationEvent = value;}
        }
        /*************************
         * CustomString Element
         ************************/
        private string customString = "";
        public string CustomString {
            get { return customString;}
        }
        /*************************
         * Geography Code Element
         ************************/
        private uint geographyCode = 0;
        public uint GeographyCode {
            get { return geographyCode;}
        }        

        /*************************
         * Icon Element
         ************************/
        private string icon = "";
        public string Icon {
            get { return icon;}
        }

        /*************************
         * Inverse Icon Element
         ************************/
        private string inverseIcon = "";
        public string InverseIcon {
            get { return inverseIcon;}
        }

        /*************************
         * KeyName Element
         ************************/
        private string keyName = "";
        public string KeyName {
            get { return keyName;}
        }

        /*************************
         * PrePend Id Element
         ************************/
        private string prependId = "";
        public string PrePendId {
            get { return prependId;}
        }

        /*************************
         * PrePend Element
         ************************/
        private string prepend = "";
        /// <summary>
        /// Not read from XML; only PrePendId is. This value stays "" until the setter fills it.
        /// </summary>
        public string PrePend {
            get { return prepend;}
            set {prepend = value;}
        }

        /*************************
         * Label Element
         ************************/
        private string label = "";
        public string Label {
            get { return label;}
        }

        /*************************
         * Num Lock Element
         ************************/
        private long numLock = 0;
        public long NumLock {
            get { return numLock;}
        }

        /*************************
         * Output Num Lock Element
         ************************/
        private long outputNumLock = 0;
        public long OutputNumLock {
            get { return outputNumLock;}
            set {outputNumLock = value;}
        }

        /*************************
         * Output String Element
         ************************/
        private string outputString = "";
        /// <summary>
        /// Like PrePend and OutputNumLock, this is never filled from XML and starts as "".
        /// </summary>
        public string OutputString {
            get { return outputString;}
            set {outputString = value;}
        }

        /*************************
         * Scan Code Element
         ************************/
        private long scanCode = 0;
        public long ScanCode {
            get { return scanCode;}
            set {scanCode = value;}
        }


        /*************************
         * State
         ************************/
        public KeyState State {
            get { return state;}
            set {state = value;}
        }

        /*************************
         * Tooltip Element
         ************************/
        private string tooltip = "";
        public string Tooltip {
            get { return tooltip;}
        }

        /*************************
         * Virtual Key Code Element
         ************************/
        private int virtualKeyCode = 0;
        public int VirtualKeyCode {
            get { return virtualKeyCode;}
            set {virtualKeyCode = value;}
        }
    }
}
