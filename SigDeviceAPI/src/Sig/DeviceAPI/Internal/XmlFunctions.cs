/*
 * Searches XML trees for elements by predicate, mainly by local name such as "id" or
 * "CryptoIDInfo". It also parses XML text without throwing.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Org.BouncyCastle.Asn1.X500;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

internal static class XmlFunctions
{
    internal static Seq<XElement> GetNodes(this XElement node, Func<XElement, bool> predicate) =>
        GetNodes(predicate, node);

    /// <summary>
    /// Results are ordered by depth, shallowest first, and include the starting element if it
    /// matches. For &lt;a&gt;&lt;id/&gt;&lt;b&gt;&lt;id/&gt;&lt;/b&gt;&lt;/a&gt; with a name test
    /// for id, level 0 gives nothing, level 1 gives the first id, and level 2 gives the nested one.
    /// </summary>
    internal static Seq<XElement> GetNodes(Func<XElement, bool> predicate, XElement node)
    {
        return Collect(predicate, LanguageExt.Seq.empty<XElement>(), Some(node).ToSeq());

        // Works level by level: it keeps the matches of the current set and recurses on all their
        // children. It stops once a level is empty, so a leaf element ends the walk.
        Seq<XElement> Collect(Func<XElement, bool> predicate, Seq<XElement> acc, Seq<XElement> elements)
        {
            var descendants = elements.Elements().ToSeq();
            if (elements.IsEmpty)
                return acc;

            return Collect(predicate, acc.Append(elements.Where(predicate)), descendants);
        }
    }


    internal static bool HasIdElement(XElement xElement)
    {
        // Matches any element named id at any depth, including the element itself. Only the local
        // name is compared, so namespaces are ignored.
        return GetNodes(n => n.Name.LocalName.ToString() == "id", xElement).Any();
    }


    internal static Seq<XElement> CryptoIdInfoElements(XDocument xElement)
    {
        return GetNodes(n => n.Name.LocalName == "CryptoIDInfo", xElement.Root);
    }

    internal static Seq<XElement> IdElements(XDocument xDocument)
    {
        return IdElements(xDocument.Root);
    }

    internal static Seq<XElement> IdElements(this XElement xElement)
    {
        return GetNodes(n => n.Name.LocalName.ToString() == "id", xElement);
    }

    internal static Option<XDocument> XParse(string xmlText)
    {
        // Any parse exception becomes None instead of propagating.
        return Try(() => XDocument.Parse(xmlText)).Match(Some, Option<XDocument>.None);
    }

    /// <summary>
    /// Returns the text value of the shallowest matching element, or None if there is no match.
    /// </summary>
    internal static Option<string> GetNode(this XElement xElement, string name)
    {
        var nodes = GetNodes(xElement, n => n.Name.LocalName.Equals(name));
        return nodes.Map(x => x.Value).ToOption();
    }
}
