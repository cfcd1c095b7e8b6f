/*
 * Three XML playlist formats are built with LINQ to XML and serialized by the base class's ToXml:
 * a WPL smil document, an Excel 2003 SpreadsheetML workbook with one worksheet, and a DIDL-Lite
 * document. Each Export builds a whole XDocument from the track list. Only DIDL-Lite reuses stored
 * metadata, copying the child elements of each track's MD string when it is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SonoSaver.eto.Data;

namespace SonoSaver.eto.Export2Text
{
    /// <summary>
    /// Windows Media Player playlist (WPL): smil with the title in its head and a media element per track.
    /// </summary>
    public class Export2TextWPL : Export2TextBase
    {
        public Export2TextWPL(FormMain formMain) : base(formMain, "WPL", ".wpl")
        {
        }

        protected override string Export(string playlistName, List<DataSetSonos.TrackRow> tracks)
        {
            // ToXml is told to omit the XML declaration, so the output starts with the wpl
            // processing instruction. ItemCount holds the number of tracks.
            var document = new XDocument(
                new XProcessingInstruction("wpl", "version=\"1.0\""),
                new XElement("smil",
                    new XElement("head",
                        new XElement("meta", new XAttribute("name", "ItemCount"), new XAttribute("content", tracks.Count)),
                        new XElement("title", playlistName)),
                    new XElement("body",
                        new XElement("seq", tracks.Select(t => new XElement("media", new XAttribute("src", GetLocation(t))))))));

            return ToXml(document, true);
        }
    }

    /// <summary>
    /// Excel XML (SpreadsheetML 2003): a worksheet with a header row and a row per track.
    /// </summary>
    public class Export2TextXMLExcel : Export2TextBase
    {
        private static readonly XNamespace m_ss = "urn:schemas-microsoft-com:office:spreadsheet";

        public Export2TextXMLExcel(FormMain formMain) : base(formMain, "Excel XML", ".xml")
        {
        }

        protected override string Export(string playlistName, List<DataSetSonos.TrackRow> tracks)
        {
            // Header and data rows must keep the same column order. A track number of 0, which is
            // also how an unset number reads, becomes null, so its Cell stays empty.
            var rows = new List<XElement> { BuildRow("Title", "Creator", "Album", "OriginalTrackNumber", "TotalTime", "Location") };
            rows.AddRange(tracks.Select(t => BuildRow(t.Title, t.Creator, t.Album,
                t.OriginalTrackNumber > 0 ? (object)t.OriginalTrackNumber : null, GetSeconds(t), GetLocation(t))));

            // a worksheet's name: at most 31 characters, none of : \ / ? * [ ]
            string sheetName = new string((playlistName ?? string.Empty).Select(c => ":\\/?*[]".IndexOf(c) >= 0 ? '_' : c).Take(31).ToArray());
            // An empty or null playlist name gives an empty sheet name, so Sheet1 is used instead.
            // A 40-character name keeps only its first 31 characters.
            var document = new XDocument(
                new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""),
                new XElement(m_ss + "Workbook",
                    new XAttribute(XNamespace.Xmlns + "ss", m_ss.NamespaceName),
                    new XAttribute("xmlns", m_ss.NamespaceName),
                    new XElement(m_ss + "Worksheet",
                        new XAttribute(m_ss + "Name", sheetName.Length > 0 ? sheetName : "Sheet1"),
                        new XElement(m_ss + "Table", rows))));

            return ToXml(document);
        }

        private static XElement BuildRow(params object[] values)
        {
            // Only int values get Type Number, and every other value is written as String. Null
            // gives an empty Cell, so later cells keep their column positions.
            return new XElement(m_ss + "Row", values.Select(v => v == null ? new XElement(m_ss + "Cell") :
                new XElement(m_ss + "Cell", new XElement(m_ss + "Data", new XAttribute(m_ss + "Type", v is int ? "Number" : "String"), v))));
        }
    }

    /// <summary>
    /// DIDL-Lite XML: the items of the tracks (their metadata as read from the Sonos system) in one DIDL-Lite document.
    /// </summary>
    public class Export2TextXMLDidl : Export2TextBase
    {
        private static readonly XNamespace m_didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        private static readonly XNamespace m_dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace m_upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
        private static readonly XNamespace m_r = "urn:schemas-rinconnetworks-com:metadata-1-0/";

        public Export2TextXMLDidl(FormMain formMain) : base(formMain, "DIDL-Lite XML", ".xml")
        {
        }

        protected override string Export(string playlistName, List<DataSetSonos.TrackRow> tracks)
        {
            var root = new XElement(m_didl + "DIDL-Lite",
                new XAttribute(XNamespace.Xmlns + "dc", m_dc.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "upnp", m_upnp.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "r", m_r.NamespaceName),
                new XAttribute("xmlns", m_didl.NamespaceName));
            foreach (var track in tracks)
            {
                // Tracks without MD get an item built from their fields, and a null Title, Creator
                // or Album yields an empty element.
                if (string.IsNullOrEmpty(track.MD))
                {
                    // no metadata: an item of the track's fields
                    root.Add(new XElement(m_didl + "item", new XAttribute("id", track.Id),
                        new XElement(m_dc + "title", track.Title),
                        new XElement(m_dc + "creator", track.Creator),
                        new XElement(m_upnp + "album", track.Album),
                        new XElement(m_didl + "res", new XAttribute("protocolInfo", track.ProtocolInfo ?? string.Empty),
                            new XAttribute("duration", track.Duration ?? string.Empty), track.Location)));
                }
                else
                {
                    // MD is parsed as a whole element, and its root's child elements are copied
                    // into this root. MD that is not well-formed XML throws XmlException and ends
                    // the export.
                    root.Add(XElement.Parse(track.MD).Elements());
                }
            }

            return ToXml(new XDocument(root));
        }
    }
}
