using System;
using System.Xml.Serialization;
using System.Xml;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Helpers for bit arithmetic and for reading typed settings from XML. Every member is static.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Returns the integer portion of log2(x)
        /// </summary>
        internal static int Log2Floor(uint x)
        {
            int log = 0;

            // Counts right shifts until x reaches zero. For example, 10 (binary 1010) gives 3.
            // Both 0 and 1 give 0.
            while ((x >>= 1) != 0)
                log++;

            return log;
        }
        /// <summary>
        /// Smallest n with 2^n &gt;= x for x &gt;= 1. For example, 10 gives 4 and 8 gives 3. x = 0
        /// gives 0.
        /// </summary>
        internal static int Log2Ceiling(uint x)
        {
            int log = Log2Floor(x);

            // x still holds the caller's value here, because Log2Floor shifted only its own copy.
            if (x > (1u << log))
                log++;

            return log;
        }
        /// <summary>
        /// Splits x so that x = fraction * 2^exponent, with |fraction| in [0.5, 1) and x's sign
        /// kept on fraction.
        /// </summary>
        internal static void FractionExponent(double x, out double fraction, out int exponent)
        {
            // Zero needs its own branch. Its exponent field is 0, which would yield fraction 0.5
            // and exponent -1022. The test also catches -0.0.
            if (x == 0.0)
            {
                fraction = 0.0;
                exponent = 0;
                return;
            }

            // 0x3fe is the stored exponent of 0.5. Writing it over the exponent field keeps the
            // sign and mantissa and puts |fraction| in [0.5, 1).
            long xbits = BitConverter.DoubleToInt64Bits(x);
            //replace exponent bits with exponent of 0
            fraction = BitConverter.Int64BitsToDouble((xbits & ~(0x7ffL << 52)) | (0x3feL << 52));
            // The bias is 1022, not 1023, because fraction was scaled into [0.5, 1). For example,
            // 10.0 has stored exponent 1026, giving exponent 4 and fraction 0.625.
            exponent = (int) ((xbits >> 52) & 0x7ff) - 1022;
        }	// FractionExponent

        /// <summary>
        /// Create a "setting" element
        /// </summary>
        /// <param name="xmlDoc">the document that will contain the element</param>
        /// <param name="elementName">element name</param>
        /// <param name="elementData">value of the element formatted as a string</param>
        /// <returns>a UserSetting XmlNode</returns>
        internal static XmlNode CreateSettingElement(XmlDocument xmlDoc, string elementName, string elementData)
        {
            // The element is created by xmlDoc but not attached, so the caller must append it.
            // Setting InnerText escapes markup characters in elementData.
            XmlElement tempElement = xmlDoc.CreateElement(elementName);
            tempElement.InnerText = elementData;
            return tempElement;
        }

        /// <summary>
        /// Return a child node by name
        /// </summary>
        /// <param name="parentNode">node to search</param>
        /// <param name="nodeName">name of child node to locate</param>
        /// <returns></returns>
        internal static XmlNode GetStateNode(XmlNode parentNode, string nodeName)
        {
            // nodeName is evaluated as an XPath expression and only the first match is returned. A
            // null parent yields null.
            if (parentNode != null)
                return parentNode.SelectSingleNode(nodeName);
            return null;
        }

        /// <summary>
        /// Retrieve a node value in string format
        /// </summary>
        /// <param name="node">node containing the element</param>
        /// <param name="elementName">name of element within node</param>
        /// <param name="elementValue">out - value of the element</param>
        /// <returns>true if element was found on the node</returns>
        internal static bool GetStateValue(XmlNode node, string elementName, out string elementValue)
        {
            if(node != null)
            {
                // Only the first match is read. A present but empty element returns true with an
                // empty string.
                XmlNode e = node.SelectSingleNode(elementName);
                if(e != null)
                {
                    elementValue = e.InnerText;
                    return true;
                }
            }
            // A missing node or element yields an empty string, never null, and false.
            elementValue = "";
            return false;
        }

        /// <summary>
        /// Retrieve a node boolean value
        /// </summary>
        /// <param name="node">node containing the element</param>
        /// <param name="elementName">name of element within node</param>
        /// <param name="elementValue">out - value of the element</param>
        /// <returns>true if element was found on the node</returns>
        internal static bool GetStateValue(XmlNode node, string elementName, out bool elementValue)
        {
            string tmp;
            if(GetStateValue(node, elementName, out tmp))
            {
                try
                {
                    // Convert.ToBoolean accepts only "True" or "False", ignoring case and
                    // surrounding whitespace. Anything else, including "1", ends in the catch.
                    elementValue = Convert.ToBoolean(tmp);
                    return true;
                }
                catch{}
            }
            // Present but unparsable text returns false, the same as a missing element.
            elementValue = false;
            return false;
        }

        /// <summary>
        /// Retrieve a node value as an integer
        /// </summary>
        /// <param name="node">node containing the element</param>
        /// <param name="elementName">name of element within node</param>
        /// <param name="elementValue">out - value of the element</param>
        /// <returns>true if element was found on the node</returns>
        internal static bool GetStateValue(XmlNode node, string elementName, out int elementValue)
        {	
            string tmp;
            if(GetStateValue(node, elementName, out tmp))
            {
                try
                {
                    // Malformed or out-of-range text throws here and falls through to the false
                    // result.
                    elementValue = Convert.ToInt32(tmp);
                    return true;
                }
                catch { }
            }
            elementValue = 0;
            return false;
        }

        /// <summary>
        /// Retrieve a node value as an unsigned integer
        /// </summary>
        /// <param name="node">node containing the element</param>
        /// <param name="elementName">name of element within node</param>
        /// <param name="elementValue">out - value of the element</param>
        /// <returns>true if element was found on the node</returns>
        internal static bool GetStateValue(XmlNode node, string elementName, out uint elementValue)
        {	
            string tmp;
            if(GetStateValue(node, elementName, out tmp))
            {
                try
                {
                    // Negative text overflows uint and is rejected like malformed text.
                    elementValue = Convert.ToUInt32(tmp);
                    return true;
                }
                catch { }
            }
            elementValue = 0;
            return false;
        }

        /// <summary>
        /// Retrieve a node value as a double
        /// </summary>
        /// <param name="node">node containing the element</param>
        /// <param name="elementName">name of element within node</param>
        /// <param name="elementValue">out - value of the element</param>
        /// <returns>true if element was found on the node</returns>
        internal static bool GetStateValue(XmlNode node, string elementName, out double elementValue)
        {
            string tmp;
            if(GetStateValue(node, elementName, out tmp))
            {
                try
                {
                    elementValue = Convert.ToDouble(tmp);
                    return true;
                }
                catch{}
            }
            elementValue = 0.0;
            return false;
        }

        /// <summary>
        /// Retrieve a node value as an enum
        /// </summary>
        /// <param name="node">node containing the element</param>
        /// <param name="elementName">name of element within node</param>
        /// <param name="elementValue">out - value of the element</param>
        /// <param name="enumType">the type of enum to parse the string into</param>
        /// <returns>true if element was found on the node</returns>
        internal static bool GetStateValue(XmlNode node, string elementName, out object elementValue, Type enumType)
        {
            string tmp;
            if(GetStateValue(node, elementName, out tmp))
            {
                try
                {
                    // Enum.Parse is case-sensitive and also accepts numeric strings and
                    // comma-separated names, including numbers matching no member. A non-enum type
                    // throws and yields false.
                    elementValue = Enum.Parse(enumType, tmp);
                    return true;
                }
                catch { }
            }
            // Returns null rather than a default enum value, since the type is known only at run
            // time.
            elementValue = null;
            return false;
        }   
    }
}
