namespace Zalnonex.XmlPusher { }
