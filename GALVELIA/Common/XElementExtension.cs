using System.Xml.Linq;

namespace GALVELIA.Common
{
    /// <summary>
    /// All four helpers skip text, comment and other non-element nodes, and return null for a null
    /// element or when no element is found.
    /// </summary>
    public static class XElementExtension
    {
        /// <summary>
        /// Gets the first element of the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static XElement FirstElement(this XElement element)
        {
            if (element == null)
                return null;

            // Only the first yielded element is used, so the scan stops at the first element
            // child.
            foreach (var el in element.Elements())
                return el;

            return null;
        }

        /// <summary>
        /// Gets the last element of the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static XElement LastElement(this XElement element)
        {
            if (element == null)
                return null;
            // Walks backwards from the last node so trailing text or comments are passed over.
            for (var el = element.LastNode; el != null; el = el.PreviousNode)
            {
                if (el is XElement)
                    return(XElement)el;
            }

            return null;
        }

        /// <summary>
        /// Gets the next sibling element: <code>XElement</code> of specified element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static XElement NextSiblingElement(this XElement element)
        {
            if (element == null)
                return null;

            // Scans forward across mixed content until an element sibling appears; a root element
            // has no siblings and returns null.
            for (var el = element.NextNode; el != null; el = el.NextNode)
            {
                if (el is XElement)
                    return (XElement)el;
            }

            return null;
        }

        /// <summary>
        /// Gets the previous sibling element: <code>XElement</code> of specified element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static XElement PreviousSiblingElement(this XElement element)
        {
            if (element == null)
                return null;

            // Mirrors the forward scan, moving towards the parent's first node.
            for (var el = element.PreviousNode; el != null; el = el.PreviousNode)
            {
                if (el is XElement)
                    return (XElement)el;
            }

            return null;
        }
    }
}
