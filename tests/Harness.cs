/*
 * Builds the test container with the shared singletons the program's startup registers. Its
 * SlnService records each dialog's message and at once runs the dialog's button action.
 * NewContainer also makes this container the ContainerLocator's and resets the static region
 * settings, so each test starts from fresh singletons. Tests run one at a time because this state
 * is process-wide.
 */
using System;
using System.Collections.Generic;
using BidderRegion.TalvoRia;
using Core.Command;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The user at the messages: records them and presses their button (confirming).</summary>
    class TestSlnService : SlnService
    {
        public TestSlnService(IContainerProvider containerProvider) : base(containerProvider) { }

        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// All three dialog kinds end here: the message is recorded, then the confirm action runs
        /// at once, and closeAction is never run.
        /// </summary>
        public override void Warning(Action action, string message, string title, string buttonText = "知道了", Action closeAction = null)
        {
            Messages.Add(message);
            action?.Invoke();
        }

        /// <summary>
        /// buttonText is dropped, since no button is shown.
        /// </summary>
        public override void Success(Action action, string message, string title, string buttonText = "知道了") => Warning(action, message, title);

        public override void ConfirmWarning(Action action, string message, string title, string buttonText = "确定") => Warning(action, message, title);
    }

    static class Harness
    {
        /// <summary>The stand-in container with the shared singletons the program's App registers.</summary>
        public static PrismContainer NewContainer()
        {
            var container = new PrismContainer();
            // Code that resolves through ContainerLocator instead of injection gets this container
            // too.
            ContainerLocator.SetContainer(container);
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<GEditorModel>();
            container.RegisterSingleton<GReaderModel>();
            container.RegisterSingleton<GConfig>();
            container.RegisterSingleton<IApplicationCommands, ApplicationCommands>();
            // Registered as an instance, so every resolve gives this TestSlnService and tests can
            // cast to it to read Messages.
            container.RegisterInstance<SlnService>(new TestSlnService(container));
            // Static, so a test that swaps the region has it put back by the next NewContainer.
            RegionCofigLocator.Current = new TalvoRiaRegion();
            return container;
        }
    }
}
