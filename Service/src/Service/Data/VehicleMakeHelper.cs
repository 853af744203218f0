/*
 * Maps a VIN's first three characters to a manufacturer name, using an XML file loaded once when
 * the helper is built. The constructor reads Data\Xml\VIN_ManufactureCodes.xml relative to the
 * current working directory and keeps every Manuf element. If loading fails, the error is traced
 * and the node list stays null, so every lookup returns an empty string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Service.Data
{
    public class VehicleMakeHelper
    {
        XmlDocument _xmlDoc;
        XmlNodeList _nodes;

        public VehicleMakeHelper()
        {
            try
            {
                _xmlDoc = new XmlDocument();
                _xmlDoc.Load(Path.Combine(Directory.GetCurrentDirectory(), "Data\\Xml\\VIN_ManufactureCodes.xml"));
                _nodes = _xmlDoc.GetElementsByTagName("Manuf");
            }
            catch (Exception ex) { Trace.WriteLine(ex); }
        }


        /// <summary>
        /// Each Manuf element's first child holds a comma-separated code list. CRLF pairs and
        /// spaces are stripped before an ordinal, case-sensitive compare, so "1FA, 1FB" matches a
        /// VIN starting 1FB and that element's name attribute is returned. The first match wins; no
        /// match gives an empty string after a trace.
        /// </summary>
        public string GetVehicleMake(string vin)
        {
            if (!string.IsNullOrEmpty(vin) && vin.Length >= 3 && _nodes != null)
            {
                var manufactureAbbr = vin.Substring(0, 3);
                try
                {
                    foreach (XmlNode manuf in _nodes)
                    {
                        var child = manuf?.ChildNodes[0];
                        if ((manuf != null) && (child != null))
                        {
                            var codes = child.InnerText.Replace("\r\n", string.Empty).Replace(" ", string.Empty).Split(',');
                            foreach (var code in codes)
                            {
                                if (manufactureAbbr.Equals(code) && (manuf.Attributes != null))
                                {
                                    var name = manuf.Attributes["name"];
                                    if (name != null)
                                    {
                                        return name.InnerText;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { Trace.WriteLine(ex); }
            }

            Trace.WriteLine("Unable to find vehicle make. VIN: " + vin);
            return string.Empty;
        }
    }
}
