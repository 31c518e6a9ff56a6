using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace Jalsalix.Tests.AddIn
{
    public class ParalegalProcessorTests
    {
        /// <summary>Created as the object library creates it: from IUnknown pointers of Word and the window.</summary>
        private static ParalegalProcessor.ParalegalProcessor NewProcessor(TimeSpan timeout)
        {
            Application app = new ApplicationClass();
            app.Documents.Add();
            var processor = new ParalegalProcessor.ParalegalProcessor(Marshal.GetIUnknownForObject(app), Marshal.GetIUnknownForObject(app.ActiveWindow));
            Assert.Equal(app.ActiveWindow.Hwnd, processor.WindowHandle);
            processor.SessionTimeout = timeout;
            return processor;
        }

        [Fact]
        public void ProlongExtendsSessionAndTurnOffStopsProcessing()
        {
            var processor = NewProcessor(TimeSpan.FromSeconds(2));
            processor.TurnOnParalegalProcessing();
            var firstExpiry = processor.SessionExpiresAt;

            Thread.Sleep(1200);
            processor.ProlongSessionTimer();
            Assert.True(processor.SessionExpiresAt > firstExpiry.AddSeconds(1));
            Thread.Sleep(1200);
            Assert.True(processor.IsSessionActive);

            processor.TurnOffParalegalProcessing();
            Assert.False(processor.IsProcessing);
            Assert.True(processor.IsSessionActive);
        }

        [Fact]
        public void ExpiredSessionStopsProcessingAndIsNotProlonged()
        {
            var processor = NewProcessor(TimeSpan.FromMilliseconds(200));
            var expired = new ManualResetEventSlim();
            processor.SessionExpired += expired.Set;
            processor.TurnOnParalegalProcessing();

            Assert.True(expired.Wait(TimeSpan.FromSeconds(5)));
            Assert.False(processor.IsProcessing);
            var expiry = processor.SessionExpiresAt;
            processor.ProlongSessionTimer();
            Assert.False(processor.IsSessionActive);
            Assert.Equal(expiry, processor.SessionExpiresAt);
        }
    }
}
