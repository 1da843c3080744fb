/*
 * Holds the shell-side types the module is built against. ModuleBase keeps the module id and
 * aggregator and gives each module a ModuleInfo whose callbacks the derived module sets. The
 * payload classes and the six event types are what module and shell exchange through the
 * aggregator, and the Resources class supplies fixed English captions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    public class ApplicationVersion
    {
    }

    public interface IAuthorization
    {
    }

    public abstract class ModuleBase : IModule
    {
        protected ModuleBase(string title, string moduleId, IEventAggregator eventAggregator, ILog log, ApplicationVersion applicationVersion, IAuthorization authorization)
        {
            ModuleId = moduleId;
            EventAggregator = eventAggregator;
            // All three callbacks start null. Program invokes Action, PreLoadAction and
            // CloseAction without a null check, so a module must set each one that callers will
            // reach.
            ModuleInfo = new ModuleInfo();
        }

        public string ModuleId { get; }
        public IEventAggregator EventAggregator { get; }
        public ModuleInfo ModuleInfo { get; }

        /// <summary>
        /// Program calls this once per module, after composition and before any event is published.
        /// That makes it the place for a derived module to set its callbacks and subscriptions.
        /// </summary>
        public virtual void Initialize()
        {
        }
    }

    /// <summary>The shell calls Action with ModuleActionParameters.Parameters as its arguments.</summary>
    public class ModuleInfo
    {
        /// <summary>
        /// Typed as Delegate so a module may choose any parameter list. The match with the supplied
        /// arguments is checked only when DynamicInvoke runs.
        /// </summary>
        public Delegate Action { get; private set; }
        public Func<IEnumerable<object>> PreLoadAction { get; private set; }
        public Func<bool> CloseAction { get; private set; }

        /// <summary>
        /// Each setter replaces any earlier callback. Because the property setters are private,
        /// these three methods are the only way to assign them.
        /// </summary>
        public void SetAction(Delegate action) => Action = action;
        public void SetPreLoadAction(Func<IEnumerable<object>> action) => PreLoadAction = action;
        public void SetCloseAction(Func<bool> action) => CloseAction = action;
    }

    public class ModuleActionParameters
    {
        public string ModuleId { get; set; }
        public string ViewId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Passed as separate arguments, so their count, order and types must match the parameters
        /// of the module's Action.
        /// </summary>
        public object[] Parameters { get; set; }
    }

    public class DownloadNewSessionPayload
    {
        public string Url { get; set; }
        public string DownloadedBy { get; set; }
        public string Msg { get; set; }
    }

    public class OpenSessionViewPayload
    {
        public Session Session { get; set; }
    }

    public class SendMessagePayload
    {
        public enum MessageType
        {
            Info,
            Error,
        }

        public MessageType SendMessageType { get; set; }
        public bool IsPopUp { get; set; }
        public string Caption { get; set; }
        public string Message { get; set; }
    }

    public class ActivateModule : CompositePresentationEvent<ModuleActionParameters> { }
    public class CloseModule : CompositePresentationEvent<ModuleActionParameters> { }
    /// <summary>
    /// The payload is typed object because Program publishes either a boxed short or a
    /// Tuple&lt;string, string&gt;.
    /// </summary>
    public class CreateNewSession : CompositePresentationEvent<object> { }
    public class DownloadNewSession : CompositePresentationEvent<DownloadNewSessionPayload> { }
    public class OpenSessionView : CompositePresentationEvent<OpenSessionViewPayload> { }
    public class SendMessage : CompositePresentationEvent<SendMessagePayload> { }
}

namespace Brimerel.MIP.UI.App.WpfUI.Common.Resources
{
    /// <summary>
    /// Every property returns the same fixed English text, with no culture lookup.
    /// </summary>
    public static class AppWpf_UI_Common
    {
        public static string ModuleTitle => "New Session";
        public static string OpenOnlineSessionErrorTitle => "Online Session";
        public static string OpenOnlineSessionError => "The online session could not be opened.";
        public static string NewSessionError => "The new session could not be created.";
    }
}
