// Stand-in for the Loqate address search (api.addressy.com, and the WebGL proxy address-proxy.example): Find and Retrieve over an address file, on this machine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace Servers
{
    public sealed class AddressServer : LocalServer
    {
        // The fields of a retrieved address that LoqateUtility reads; those the file doesn't give are empty.
        static readonly string[] Fields = ("Id DomesticId Language LanguageAlternatives Department Company SubBuilding BuildingNumber BuildingName "
            + "SecondaryStreet Street Block Neighbourhood District City Line1 Line2 Line3 Line4 Line5 AdminAreaName AdminAreaCode Province "
            + "ProvinceName ProvinceCode PostalCode CountryName CountryIso2 CountryIso3 CountryIsoNumber SortingNumber1 SortingNumber2 Barcode "
            + "POBoxNumber Label Type DataLevel").Split(' ').Concat(Enumerable.Range(1, 20).Select(i => "Field" + i)).ToArray();

        readonly List<Dictionary<string, string>> addresses = new List<Dictionary<string, string>>();

        // The file: a line of field names, then an address a line, fields split by '|' ('#' lines are comments).
        public AddressServer(string file)
        {
            string[] lines = File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).ToArray();
            string[] names = lines[0].Split('|');
            foreach (string line in lines.Skip(1))
            {
                string[] values = line.Split('|');
                var a = new Dictionary<string, string>();
                for (int i = 0; i < names.Length; i++) a[names[i]] = i < values.Length ? values[i].Trim() : "";
                string first = string.Join(", ", new[] { a["SubBuilding"], a["BuildingName"], (a["BuildingNumber"] + " " + a["Street"]).Trim() }.Where(s => s.Length > 0));
                string[] label = new[] { first, a["District"], a["City"], a["Province"], a["PostalCode"] }.Where(s => s.Length > 0).ToArray();
                for (int i = 0; i < 5; i++) a["Line" + (i + 1)] = i < label.Length ? label[i] : "";
                a["Label"] = string.Join("\n", label.Append(a["CountryName"]));
                addresses.Add(a);
            }
        }

        protected override byte[] Answer(HttpListenerRequest request)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query);
            string path = request.Url.AbsolutePath;
            IEnumerable<XElement> rows = null;
            // Any non-empty Key is accepted here, while the real service also rejects keys it does
            // not know.
            if (path.StartsWith("/Capture/") && string.IsNullOrEmpty(query["Key"]))   // the proxy adds the key itself
                rows = Error("2", "Key missing", "The request gave no Key.", "Give the account's Key.");
            else if (path.Contains("Retrieve")) rows = Retrieve(query["Id"] ?? "");
            else if (path.Contains("Find")) rows = Find(query);
            return rows == null ? null : Encoding.UTF8.GetBytes(new XElement("Response", rows).ToString());
        }

        // The addresses whose text holds every word, in the countries asked (alpha-3), or those of one container; a postcode
        // or street with several found addresses is answered as that container.
        IEnumerable<XElement> Find(NameValueCollection query)
        {
            string container = query["Container"] ?? "";
            int limit = int.TryParse(query["Limit"], out int n) && n > 0 ? n : int.MaxValue;
            if (container.Length > 0)
            {
                var inside = addresses.Where(a => ContainerId(a) == container).ToList();
                return inside.Count == 0 ? Unknown(container) : inside.Take(limit).Select(a => AddressRow(a, new string[0])).ToList();
            }
            string[] words = (query["Text"] ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string[] countries = (query["Countries"] ?? "").ToUpperInvariant().Split(',', StringSplitOptions.RemoveEmptyEntries);
            return addresses
                .Where(a => words.Length > 0 && (countries.Length == 0 || countries.Contains(a["CountryIso3"])))
                .Where(a => words.All(w => a["Label"].ToLowerInvariant().Contains(w)))
                .GroupBy(ContainerId)
                .Take(limit)
                .Select(g => g.Count() > 1 ? ContainerRow(g.First(), words) : AddressRow(g.First(), words))
                .ToList();
        }

        IEnumerable<XElement> Retrieve(string id)
        {
            Dictionary<string, string> a = addresses.FirstOrDefault(x => x["Id"] == id);
            return a == null ? Unknown(id) : new[] { Row(Fields.Select(f => (f, a.TryGetValue(f, out string v) ? v : "")).ToArray()) };
        }

        static string ContainerId(Dictionary<string, string> a) => a["CountryIso3"] + "|" + a["Container"];

        XElement ContainerRow(Dictionary<string, string> a, string[] words)
        {
            string id = ContainerId(a);
            return Row(("Id", id), ("Type", a["Container"] == a["PostalCode"] ? "Postcode" : "Street"), ("Text", a["Container"]),
                ("Highlight", Highlight(a["Container"], words)), ("Description", addresses.Count(x => ContainerId(x) == id) + " Addresses"));
        }

        static XElement AddressRow(Dictionary<string, string> a, string[] words) =>
            Row(("Id", a["Id"]), ("Type", "Address"), ("Text", a["Line1"]), ("Highlight", Highlight(a["Line1"], words)),
                ("Description", string.Join(", ", a["Label"].Split('\n').Skip(1).SkipLast(1))));

        // Where the words stand in the text: "start-end" pairs.
        static string Highlight(string text, string[] words) =>
            string.Join(",", words.Select(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase)).Zip(words).Where(p => p.First >= 0).Select(p => p.First + "-" + (p.First + p.Second.Length)));

        static XElement[] Unknown(string id) => Error("1", "Unknown Id", "No address or container has the Id '" + id + "'.", "Find the address again.");

        static XElement[] Error(string code, string description, string cause, string resolution) =>
            new[] { Row(("Error", code), ("Description", description), ("Cause", cause), ("Resolution", resolution)) };

        static XElement Row(params (string Name, string Value)[] fields) => new XElement("Data", fields.Select(f => new XElement(f.Name, f.Value)));
    }
}
