/*
 * Converts a KX effector to and from a UTF-8 XML buffer. Effector2Buffer writes one Module element
 * per non-system module from KXCommProtocol.GetNonSystemModuleData, plus the system data
 * parameters. Buffer2Effector loads the XML, checks the root name and passes its type to the
 * caller's predicate. It then fills a new, unconnected KXEffectorModel module by module through
 * KXCommProtocol.SetNonSystemModuleData and sets the system parameters' initV. LoadFromFile only
 * reads the bytes and calls Buffer2Effector. Mode names are written and read only when
 * isContainAllSystemData is set on that side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using GARDENIA.Comm.KXComm;
using GARDENIA.Common;
using GARDENIA.Core;

namespace GARDENIA.Effectors.KX
{
    /// <summary>
    /// KX data as XML: &lt;Effector type="..."&gt; with one &lt;Module&gt; per module holding the
    /// list of shorts the device transfers, and &lt;System&gt; holding the system module's data
    /// parameters (and, with all system data, the mode names).
    /// </summary>
    public static class KXDataStorage
    {
        public static byte[] Effector2Buffer(KXEffectorModel effector, string type, bool isContainAllSystemData)
        {
            XElement root = new XElement("Effector", new XAttribute("type", type));
            foreach (ModuleBase module in effector.nonSystemModules)
            {
                root.Add(new XElement("Module", new XAttribute("index", module.moduleIndex),
                    string.Join(" ", KXCommProtocol.GetNonSystemModuleData(module.moduleIndex, effector))));
            }
            // The private flag is written as 1 or 0, and Buffer2Effector reads any non-zero value
            // as true. The data parameters are written from v, their current values.
            XElement system = new XElement("System", new XAttribute("private", effector.system.dataIsPrivate ? 1 : 0),
                string.Join(" ", effector.system.dataParams.Select(p => p.v)));
            if (isContainAllSystemData)
            {
                foreach (string name in effector.system.deviceModeList)
                {
                    system.Add(new XElement("Mode", name));
                }
            }
            root.Add(system);
            using (MemoryStream stream = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte-order mark, and the declaration names utf-8
                // to match.
                new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(new StreamWriter(stream, new UTF8Encoding(false)));
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Throws InvalidDataException when the data is malformed or its type is refused by
        /// checkModel.
        /// </summary>
        public static EffectorModelBase Buffer2Effector(byte[] buffer, Func<string, bool> checkModel, bool isContainAllSystemData)
        {
            try
            {
                XElement root;
                using (MemoryStream stream = new MemoryStream(buffer))
                {
                    root = XDocument.Load(stream).Root;
                }
                // A missing type attribute reaches checkModel as null, so the predicate decides
                // whether untyped data is accepted.
                if (root == null || root.Name != "Effector" || !checkModel((string)root.Attribute("type")))
                {
                    throw new InvalidDataException("Not data of this model.");
                }
                // Built with no event buses, like the staging copy, so filling it does not notify
                // the live buses.
                KXEffectorModel effector = new KXEffectorModel(null, null);
                foreach (ModuleBase module in effector.nonSystemModules)
                {
                    // Modules are matched by their index attribute, not by their order in the
                    // file; if two elements share an index, the first one wins.
                    XElement element = root.Elements("Module").FirstOrDefault(e => (int)e.Attribute("index") == module.moduleIndex);
                    // A false result from SetNonSystemModuleData rejects the whole buffer, just as
                    // a missing element does.
                    if (element == null || !KXCommProtocol.SetNonSystemModuleData(module.moduleIndex, ParseShorts(element.Value), 0, effector))
                    {
                        throw new InvalidDataException("Module data missing or too short.");
                    }
                }
                XElement system = root.Element("System");
                // If the System element is absent, system is null and reading Value throws
                // NullReferenceException, which the catch below turns into InvalidDataException.
                short[] values = ParseShorts(system.Value);
                ShortParam[] dataParams = effector.system.dataParams;
                // Extra values are ignored: 42 values for 40 parameters fill all 40 and drop the
                // last 2.
                if (values.Length < dataParams.Length)
                {
                    throw new InvalidDataException("System data too short.");
                }
                for (int i = 0; i < dataParams.Length; i++)
                {
                    dataParams[i].initV = values[i];
                }
                effector.system.dataIsPrivate = (int)system.Attribute("private") != 0;
                if (isContainAllSystemData)
                {
                    string[] names = system.Elements("Mode").Select(e => e.Value).ToArray();
                    // At most the list's length is copied. With fewer Mode elements the remaining
                    // names keep their current values, and with none the list is unchanged.
                    Array.Copy(names, effector.system.deviceModeList, Math.Min(names.Length, effector.system.deviceModeList.Length));
                }
                return effector;
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is NullReferenceException || ex is OverflowException)
            {
                throw new InvalidDataException(ex.Message, ex);
            }
        }

        public static EffectorModelBase LoadFromFile(string filePath, Func<string, bool> checkModel, bool isContainAllSystemData = false)
        {
            return Buffer2Effector(File.ReadAllBytes(filePath), checkModel, isContainAllSystemData);
        }

        private static short[] ParseShorts(string text)
        {
            // Any run of spaces, tabs or line breaks separates values, so empty or blank text
            // gives an empty array.
            return text.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(short.Parse).ToArray();
        }
    }
}
