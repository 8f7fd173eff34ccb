/*
 * Wraps an XElement and a namespace with typed helpers that read and write its namespaced child
 * elements and its attributes, plus a PropertyChanged event that subclasses raise. Readers do not
 * throw for a missing child or attribute but return a default: empty text, the caller's default, a
 * zero span, the current time or today. Values that are present are converted with the XElement
 * and XAttribute explicit operators, which use XML schema formats.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel;
using System.Windows;

namespace MelleRa.ProjectModel
{
    /// <summary>
    /// Wrapper object of the XElement class. provide easier\uniformed way to access/modify the element objects which could be embedded in some lower level
    /// </summary>
    public class XElementWrapper : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// the wrapped XElement object
        /// </summary>
        public XElement XElement { get; set; }
        private XNamespace ns;
        protected XNamespace Namespace { get { return ns; } }
        private XDocument doc;

        public XElementWrapper(XElement element, XNamespace ns, XDocument doc)
        {
            this.doc = doc;
            this.XElement = element;
            this.ns = ns;
        }

        /// <summary>
        /// A null name yields null, and a missing child yields empty text.
        /// </summary>
        public string GetDescendantValue(string elemName)
        {
            if (elemName == null)
                return null;
            if (XElement.Element(ns + elemName) == null)
                return string.Empty;
            XElement element = XElement.Element(ns + elemName);
             if (element == null)
                 return string.Empty;
            return element.Value;
        }

        public int GetIntDescendantValue(string elemName, int defaultValue)
        {
            if (elemName == null)
                return defaultValue;
            XElement element = XElement.Element(ns + elemName);
            if (element == null)
                return defaultValue;
            // Parsed as a double and then floored, so 2.7 gives 2 and -2.5 gives -3.
            return (int)Math.Floor((double)element);
        }

        public double GetDoubleDescendantValue(string elemName, double defaultValue)
        {
            if (elemName == null)
                return defaultValue;
            XElement element = XElement.Element(ns + elemName);
            if (element == null)
                return defaultValue;
            return (double)element;
        }

        public DateTime GetDateDescendantValue(string elemName)
        {
            // The default is DateTime.Now's ticks labelled DateTimeKind.Utc; unlike the other
            // readers, an empty name also returns this default.
            DateTime ret = new DateTime(DateTime.Now.Ticks, DateTimeKind.Utc); ;

            if (!string.IsNullOrEmpty(elemName))
            {
                var element = XElement.Element(ns + elemName);
                if (element != null)
                    ret = (DateTime)element;
            }

            return ret;
        }

        public TimeSpan GetTimeSpanDescendantValue(string elemName)
        {
            if (elemName == null)
                return TimeSpan.Zero;
            XElement element = XElement.Element(ns + elemName);
          
            if (element == null)
                return TimeSpan.Zero;
            return (TimeSpan)element;
        }

        /// <summary>
        /// SetElementValue adds the child if it is missing, replaces its value if it is present,
        /// and removes it when the value is null.
        /// </summary>
        public void SetDescendantValue(string elemName, string value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public void SetDateDescendantValue(string elemName, DateTime value)
        {
            XElement.SetElementValue(ns + elemName, value);

        }

        public void SetIntDescendantValue(string elemName, int value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public void SetDescendantValue(string elemName, bool value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }


        public string GetAttributeValue(string attributeName)
        {
            var item = XElement.Attribute(attributeName);
            if (item == null)
                return string.Empty;
           return item.Value;
        }

        public int GetIntAttributeValue(string attributeName)
        {
            var item = XElement.Attribute(attributeName);
            if (item == null)
                return 0;
            return (int)Math.Floor((double)item);
        }



        public DateTime GetDateAttributeValue(string attributeName)
        {
            XAttribute attrib = XElement.Attribute(attributeName);
            if (attrib == null)
                return DateTime.Today;
            return (DateTime)attrib;
        }

        public void SetAttributeValue(string attributeName, string value)
        {
            XElement.SetAttributeValue(attributeName, value);
        }

        /// <summary>
        /// Requires the attribute to exist already; of these setters only SetAttributeValue creates
        /// a missing one.
        /// </summary>
        public void SetDateAttributeValue(string attributeName, DateTime value)
        {
          XElement.Attribute(attributeName).SetValue(value);
        }

        public void SetIntAttributeValue(string attributeName, int value)
        {
         
            XElement.Attribute(attributeName).SetValue(value);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by subclass setters after each real change.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
