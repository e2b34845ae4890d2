/*
 * Turns a chart template XML document into a chart that carries generated objects. The constructor
 * finds the main indicator and the named secondary indicator, detaches the secondary window, and
 * strips every object element out of both indicators into a dictionary of templates keyed by
 * object name. AddLevel, AddBar and AddLabel then clone a template, fill in its description, times
 * and values, append it to an indicator and rename it with a shared counter. Bars and labels
 * reattach the secondary window before adding to it, while levels go to the main indicator and
 * leave that window as it is.
 */
using OptL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace MT4Tools
{
    public class TemplateBuilder:ITemplateBuilder
    {
        /// <summary>
        /// Name of the secondary indicator window
        /// </summary>
        public const string SecondWindowName = "Standard Deviation";


        XmlDocument owner;

        /// <summary>
        /// indicator node in MT4 template file, describing the price data window
        /// </summary>
        public XmlElement indicatorPrimary;
        public XmlElement indicatorSecondary;

        /// <summary>
        /// Kept detached after construction, so the output holds the secondary window only once a
        /// bar or label has been added.
        /// </summary>
        XmlElement secondaryWindow;

        CurrencyInfo ci;

        bool spot;

        /// <summary>
        /// Keyed by the object_name text of each harvested object; a second object with the same
        /// name makes Dictionary.Add throw during construction.
        /// </summary>
        Dictionary<string, XmlElement> Templates = new Dictionary<string, XmlElement>();
        public TemplateBuilder(XmlDocument owner, CurrencyInfo ci, bool spot)
        {
            this.owner = owner;
            this.ci = ci;
            this.spot = spot;
            indicatorPrimary = (XmlElement)owner.SelectSingleNode("/chart/window/indicator[name='main']");
            indicatorSecondary = (XmlElement)owner.SelectSingleNode("/chart/window/indicator[name='" + SecondWindowName + "']");

            secondaryWindow = (XmlElement)owner.SelectSingleNode("/chart/window[indicator/name='" + SecondWindowName + "']");
            // Detaches the window from the document's first child; indicatorSecondary still
            // references the indicator found above, so objects can be appended to it while the
            // window is out of the tree.
            owner.FirstChild.RemoveChild(secondaryWindow);

            ProcessElementTemplates(indicatorPrimary);
            ProcessElementTemplates(indicatorSecondary);
        }

        /// <summary>
        /// After processing all XML child elements that have name "Object", are deleted and used as templates.
        /// </summary>
        void ProcessElementTemplates(XmlElement indicator)
        {
            var toDelete = new List<XmlElement>();

            // Matches are collected first and removed in the second loop, so ChildNodes is not
            // changed while it is being enumerated.
            foreach (var sibl in indicator.ChildNodes)
            {
                var elem = sibl as XmlElement;
                if (elem.LocalName != "object") continue;
                this.Templates.Add(elem.SelectSingleNode("object_name").InnerText, elem);
                toDelete.Add(elem);
            }

            foreach (var sibl in toDelete)
            {
                var elem = sibl as XmlElement;
                indicator.RemoveChild(elem);
            }
        }
        void EnsureSecondaryWindowPresent()
        {
            // AppendChild on a node already in the tree moves it, so repeated calls leave one copy
            // of the window, placed last under the root.
            owner.FirstChild.AppendChild(secondaryWindow);
        }


        public void AddLabel(DateTime date, string name, string description, string template)
        {
            // The template name is checked before anything touches the document, so a missing
            // template leaves the chart unchanged.
            if (!Templates.ContainsKey(template)) throw new TemplateNotFound(template);
            EnsureSecondaryWindowPresent();

            var newElem = Templates[template].Clone();
            if (newElem.SelectSingleNode("description") == null)
                newElem.AppendChild(owner.CreateElement("description"));
            newElem.SelectSingleNode("description").InnerText = description;


            // Only the time of day of the template's time_0 is kept and added to date: for a date
            // at midnight and a template time of 10:30:00, the label lands at 10:30:00 that day. A
            // template without time_0 makes .Value throw.
            var t = newElem.SelectSingleNode("time_0");
            var timeN = GetNodeTime(t).Value;
            SetNodeTime(t, date.Add(new TimeSpan(timeN.Hour, timeN.Minute, timeN.Second)));
            indicatorSecondary.AppendChild(newElem);
            // Names are "OptL" + counter + "_" + name, so objectId 3 and name "x" give "OptL3_x";
            // the counter keeps names apart even when name repeats.
            newElem.SelectSingleNode("object_name").InnerText = "OptL" + this.objectId + "_" + name;
            this.objectId++;
        }

        private static DateTime _baseDate = new DateTime(1970, 1, 1);

        /// <summary>
        /// Example: one day after the base date becomes "86400"; fractional seconds are rounded by
        /// the "0" format, and DateTime.Kind is not consulted.
        /// </summary>
        public static void SetNodeTime(XmlNode xmlNode, DateTime date)
        {
            // Times are stored as whole seconds since 1970-01-01.
            xmlNode.InnerText = date.Subtract(_baseDate).TotalSeconds.ToString("0");
        }

        /// <summary>
        /// Inverse of SetNodeTime; returns null when the node is absent instead of throwing.
        /// </summary>
        public static DateTime? GetNodeTime(XmlNode timeNode)
        {
            if (timeNode != null)
                return _baseDate.AddSeconds(double.Parse(timeNode.InnerText));
            else return null;
        }

        /// <summary>
        /// Draws a vertical segment in the secondary window at pos, from value 0 up to fractHeight,
        /// by giving both ends the same time.
        /// </summary>
        public void AddBar(float fractHeight, DateTime pos, string name, string description, string template)
        {
            if (!Templates.ContainsKey(template)) throw new TemplateNotFound(template);
            EnsureSecondaryWindowPresent();
            var newElem = Templates[template].Clone();
            if (newElem.SelectSingleNode("description") == null)
                newElem.AppendChild(owner.CreateElement("description"));
            newElem.SelectSingleNode("description").InnerText = description;

            SetNodeTime(newElem.SelectSingleNode("time_0"), pos);
            SetNodeTime(newElem.SelectSingleNode("time_1"), pos);
            newElem.SelectSingleNode("value_0").InnerText = "0";
            // float.ToString uses the current culture, so a decimal comma is turned into a point:
            // 0,75 becomes 0.75.
            newElem.SelectSingleNode("value_1").InnerText = fractHeight.ToString().Replace(",", ".");
            indicatorSecondary.AppendChild(newElem);
            newElem.SelectSingleNode("object_name").InnerText = "OptL" + this.objectId + "_" + name;
            this.objectId++;

        }

        public float SecondaryMin
        {
            get
            {
                return float.Parse(indicatorSecondary.SelectSingleNode("min").InnerText, CultureInfo.InvariantCulture);
            }
            set
            {
                indicatorSecondary.SelectSingleNode("min").InnerText = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public float SecondaryMax
        {
            get
            {
                return float.Parse(indicatorSecondary.SelectSingleNode("max").InnerText, CultureInfo.InvariantCulture);
            }
            set
            {
                indicatorSecondary.SelectSingleNode("max").InnerText = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Starts at 1 and grows by one for each object added through AddLabel, AddBar or AddLevel.
        /// </summary>
        int objectId = 1;
        public void AddLevel(decimal level0, decimal level1, DateTime start, DBParser spotDb, float fractLength, string name, string description, string template)
        {
            // NaN is rejected before it can reach Math.Max and TimeSpan.FromMinutes below.
            if (float.IsNaN(fractLength))
                throw new Exception();
            if (!Templates.ContainsKey(template)) throw new TemplateNotFound(template);
            if (spot)
            {
                // In spot mode, reverse pairs are inverted, then forward points times the
                // multiplier are subtracted, with missing points counted as 0. For example, level
                // 1.25 on a reverse pair with fp 10 and multiplier 0.0001 gives 0.8 - 0.001 =
                // 0.799. A zero level on a reverse pair throws DivideByZeroException.
                var fp = spotDb.ForwardPoints[ci.ForexName] ?? 0;

                level0 = (ci.IsReverse ? 1 / level0 : level0) - fp * ci.ForwardPointsMultiplier;
                level1 = (ci.IsReverse ? 1 / level1 : level1) - fp * ci.ForwardPointsMultiplier;
            }
            var newElem = Templates[template].Clone();
            if (newElem.SelectSingleNode("description") == null)
                newElem.AppendChild(owner.CreateElement("description"));
            newElem.SelectSingleNode("description").InnerText = description;
            SetNodeTime(newElem.SelectSingleNode("time_0"), start);
            newElem.SelectSingleNode("value_0").InnerText = level0.ToString().Replace(",", ".");
            newElem.SelectSingleNode("value_1").InnerText = level1.ToString().Replace(",", ".");
            // The length is fractLength days expressed in minutes, with a floor of one hour: 0.5
            // gives 720 minutes, and 0.01 gives 14.4, which is raised to 60.
            var length = TimeSpan.FromMinutes(Math.Max(60, 24 * 60 * fractLength));
            SetNodeTime(newElem.SelectSingleNode("time_1"), start.Add(length));
            // Levels go to the main window and never call EnsureSecondaryWindowPresent.
            indicatorPrimary.AppendChild(newElem);
            newElem.SelectSingleNode("object_name").InnerText = "OptL" + this.objectId + "_" + name;
            this.objectId++;
        }

        public void AddOrder(decimal openPrice, DateTime openTime, decimal closePrice, DateTime closeTime, string description, bool isBuy)
        {

        }
    }

    /// <summary>
    /// Raised by the Add methods when a template name has no harvested object; TemplateName holds
    /// the missing name.
    /// </summary>
    public class TemplateNotFound : Exception
    {
        public TemplateNotFound(string templateName)
        {
            this.TemplateName = templateName;
        }

        private string _TemplateName;

        public string TemplateName
        {
            get { return _TemplateName; }
            set { _TemplateName = value; }
        }
    }
}
