using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace macroTempProcesessor
{
    /// <summary>
    /// The model a generation runs on, read from the model XML. The root element is the model (id,
    /// name, buildtools); its children are app, userSpec, cxadbms (0..n), classes/class,
    /// classRelations/classRelation and opws/opw.
    /// </summary>
    class TModel
    {
        public XmlNode model;
        public XmlNode app;
        public XmlNode userSpec;
        public XmlNodeList cxadbms;
        public XmlNodeList classes;
        public XmlNodeList classRelations;
        public XmlNodeList opws;
        public Dictionary<string, XmlNode> opwsByFileName;
        public string modelName;
        /// <summary>
        /// Folder of the model file, without a trailing separator.
        /// </summary>
        public string dirModel;

        public void loadModelFromXML(string aFileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(aFileName);

            model = doc.DocumentElement;
            modelName = model.Attributes["name"].Value;
            dirModel = Path.GetDirectoryName(Path.GetFullPath(aFileName));

            app = model.SelectSingleNode("app");
            userSpec = model.SelectSingleNode("userSpec");
            cxadbms = model.SelectNodes("cxadbms");
            classes = model.SelectNodes("classes/class");
            classRelations = model.SelectNodes("classRelations/classRelation");
            opws = model.SelectNodes("opws/opw");

            // getDirRaizFromOpWRaiz follows IdOpWRaiz through this index up to the root opw.
            opwsByFileName = new Dictionary<string, XmlNode>();
            foreach (XmlNode opw in opws)
            {
                opwsByFileName[opw.Attributes["OpWFileName"].Value] = opw;
            }
        }
    }
}
