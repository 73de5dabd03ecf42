/*
 * Timing and debug helper for keyboard operations. Each instance carries a component name and a
 * Guid, and both constructors attach one shared console trace listener and switch on
 * Trace.AutoFlush. MarkTime records the current time and passes a timestamped message on; DebugOut
 * and DebugOutLn pass their message on unchanged.
 */
namespace Tablet.SoftKeyboard.BusinessLogic {
    using System;
    using System.Diagnostics;
	
    /// <summary>
    /// This class is for marking times of keyboard operations.
    /// </summary>
    public class KeyboardPerformance {
        string componentName = "";
        private Guid guid = new Guid();

        /// <summary>
        /// Static, so every instance shares this single listener on Console.Out.
        /// </summary>
        static TextWriterTraceListener traceListener = new TextWriterTraceListener(Console.Out);

        DateTime markedTime = DateTime.Now;

        
        /*---------------------------------------------
        * Keyboard Performance graphing methods
        *---------------------------------------------*/
        public KeyboardPerformance() {
            // The Contains check keeps later instances from adding the shared listener a second
            // time.
            if (!Trace.Listeners.Contains(traceListener)) {
                Trace.Listeners.Add(traceListener);
            }
            // AutoFlush is process-wide and affects all Trace listeners, not only this one.
            Trace.AutoFlush = true;
        }
        public KeyboardPerformance(string componentName, Guid guid) {
            this.guid = guid;
            this.componentName = componentName;
            if (!Trace.Listeners.Contains(traceListener)) {
                Trace.Listeners.Add(traceListener);
            }
            Trace.AutoFlush = true;
        }


        public String Name {
            get{return componentName;}
            set{componentName = value;}
        }


        public void MarkTime(string msg) {
            markedTime = DateTime.Now;
            // A mark at 14:03:07.1234567 produces "<msg> Time: 14.03.07.12345", with five
            // fractional-second digits.
            StringOutLn(msg + " Time: "+markedTime.ToString("HH.mm.ss.fffff"));
        }


        public void DebugOutLn(string msg) {
            StringOutLn(msg);
        }

        public void DebugOut(string msg) {
            StringOut(msg);
        }


        private void StringOut(string msg) {
        }

        private void StringOutLn(string msg){
        }
    }
}
