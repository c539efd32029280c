namespace jp.co.belnoria.impl.isoa.logging
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    using Util;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Messages {
        //コードと説明文を持つ辞書リスト
        private static Dictionary<string, MessagesMessage> msgs;
        //ログ書式ファイルのパス
        private static readonly string file = @"conf\Messages.xml";

        private MessagesMessage[] messageField;

        //書式取り出し
        public static string Get(string code)
        {
            if(msgs == null)
            {
             Init();
            }
            MessagesMessage msg;
            if(msgs.TryGetValue(code, out msg))
             return msg.format;
            else
             return "";
        }
        // Xml書式からコードのリスト
        private static void Init()
        {
            var programdirectory = Application.GetProgramDirectory(); 
            var path = Path.Combine(programdirectory, file);

            Messages m;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                XmlSerializer xs = new XmlSerializer(typeof(Messages));
                m = xs.Deserialize(fs) as Messages;
            }
            // The list is published only once it is complete, and a failed load leaves it null.
            var list = new Dictionary<string, MessagesMessage>();
            foreach (var i in m.Message)
            {
                if (!list.ContainsKey(i.code))
                {
                    list.Add(i.code, i);
                }
            }
            msgs = list;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Message")]
        public MessagesMessage[] Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class MessagesMessage {
        
        private string codeField;
        
        private int levelField;
        
        private string formatField;
        
        /// <remarks/>
        public string code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        public int level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }
        
        /// <remarks/>
        public string format {
            get {
                return this.formatField;
            }
            set {
                this.formatField = value;
            }
        }
    }
}
