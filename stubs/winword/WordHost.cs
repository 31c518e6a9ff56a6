// Stand-in for Word as the host of the add-in (winword.exe): does for Jalsalix.Container.Word what Word
// and the VSTO runtime do, and no more. It opens documents in the Word stand-in, creates ThisAddIn with the
// Application and raises its start-up, loads its ribbon (customUI XML, onLoad with the host's IRibbonUI),
// clicks ribbon buttons by calling the onAction callback the XML names, and shuts the add-in down.
// Product pages can't run script here, so page-script calls can be replayed on a pane's ObjectForScripting.
using System;
using System.Linq;
using System.Reflection;
using Application = Microsoft.Office.Interop.Word.Application;
using System.Xml.Linq;
using Jalsalix.Container;
using Jalsalix.Container.Word;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Word;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WordStandIn
{
    public class WordHost : IDisposable
    {
        public WordHost()
        {
            Application = new ApplicationClass();
        }

        public Application Application { get; }

        public ThisAddIn AddIn { get; private set; }

        public IRibbonExtensibility Ribbon { get; private set; }

        /// <summary>The XML the ribbon gave when last (re)loaded by the host.</summary>
        public string RibbonXml { get; private set; }

        public Document Open(string path)
        {
            object fileName = path;
            object missing = Type.Missing;
            return Application.Documents.Open(ref fileName, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
        }

        /// <summary>
        /// Creates the add-in, raises its start-up and loads its ribbon, as Word does on start.
        /// </summary>
        public ThisAddIn StartAddIn()
        {
            var context = new HostContext(Application);
            AddIn = new ThisAddIn(new ApplicationFactory(), context);
            ((IEntryPoint)AddIn).Initialize(context);
            ((IEntryPoint)AddIn).FinishInitialization();
            Ribbon = (IRibbonExtensibility)((IAddInExtension)AddIn).RequestService(typeof(IRibbonExtensibility).GUID);
            LoadRibbon();
            return AddIn;
        }

        private void LoadRibbon()
        {
            RibbonXml = Ribbon.GetCustomUI("Microsoft.Word.Document");
            string onLoad = (string)XDocument.Parse(RibbonXml).Root.Attribute("onLoad");
            if (onLoad != null)
            {
                Callback(onLoad, new HostRibbonUI(this));
            }
        }

        /// <summary>
        /// Clicks the ribbon control with the id: calls the onAction callback the ribbon XML names for it.
        /// </summary>
        public void Click(string controlId)
        {
            var control = XDocument.Parse(RibbonXml).Descendants().FirstOrDefault(e => (string)e.Attribute("id") == controlId);
            if (control == null)
            {
                throw new ArgumentException("The ribbon has no control " + controlId + ".");
            }
            Callback((string)control.Attribute("onAction"), new HostRibbonControl(controlId));
        }

        private object Callback(string name, params object[] args)
        {
            return Ribbon.GetType().InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, Ribbon, args);
        }

        /// <summary>
        /// The add-in's pane controls, as the host shows them.
        /// </summary>
        public JalsalixMicrosoftAddin[] Panes()
        {
            return AddIn.CustomTaskPanes.Select(p => p.Control).OfType<JalsalixMicrosoftAddin>().ToArray();
        }

        /// <summary>
        /// Replays one page-script call, `member.path(args as JSON)`, on the pane browser's
        /// ObjectForScripting, the way a script engine reaches window.external; returns the result as JSON.
        /// </summary>
        public static string Replay(object scriptObject, string line)
        {
            int open = line.IndexOf('(');
            string[] path = line.Substring(0, open).Trim().Split('.');
            string argsJson = line.Substring(open + 1, line.LastIndexOf(')') - open - 1).Trim();
            object[] args = argsJson.Length == 0 ? new object[0]
                : JArray.Parse("[" + argsJson + "]").Select(t => t is JValue v ? v.Value : (object)t.ToString(Formatting.None)).ToArray();

            object target = scriptObject;
            for (int i = 0; i < path.Length - 1; i++)
            {
                target = Invoke(target, path[i], BindingFlags.GetProperty | BindingFlags.GetField, new object[0]);
            }
            object result = Invoke(target, path[path.Length - 1], BindingFlags.InvokeMethod, args);
            return JsonConvert.SerializeObject(result);
        }

        private static object Invoke(object target, string name, BindingFlags flags, object[] args)
        {
            flags |= BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            return target is IReflect reflect
                ? reflect.InvokeMember(name, flags, null, target, args, null, null, null)
                : target.GetType().InvokeMember(name, flags, null, target, args);
        }

        /// <summary>
        /// Shuts the add-in down, as Word does when it closes.
        /// </summary>
        public void Dispose()
        {
            if (AddIn != null)
            {
                ((IEntryPoint)AddIn).OnShutdown();
            }
            AddIn = null;
        }

        /// <summary>The host's objects the runtime hands the add-in: Word's Application.</summary>
        private class HostContext : IServiceProvider
        {
            private readonly Application application;

            public HostContext(Application application)
            {
                this.application = application;
            }

            public object GetService(Type serviceType)
            {
                return serviceType.IsInstanceOfType(application) ? application : null;
            }
        }

        private class HostRibbonControl : IRibbonControl
        {
            public HostRibbonControl(string id)
            {
                Id = id;
            }

            public string Id { get; }

            public object Context => null;

            public string Tag => null;
        }

        /// <summary>The host's loaded ribbon: invalidating reloads the add-in's XML.</summary>
        private class HostRibbonUI : IRibbonUI
        {
            private readonly WordHost host;

            public HostRibbonUI(WordHost host)
            {
                this.host = host;
            }

            public string ActiveTab { get; private set; }

            public void Invalidate()
            {
                host.RibbonXml = host.Ribbon.GetCustomUI("Microsoft.Word.Document");
            }

            public void ActivateTab(string ControlID) => ActiveTab = ControlID;
        }
    }
}
