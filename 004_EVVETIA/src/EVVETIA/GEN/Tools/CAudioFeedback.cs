/*
 * Speaks text aloud through one static SpeechSynthesizer. Play hands text to a CQueueManager, and
 * that queue's pump thread calls PlayTextCallback, which calls PlayText, which sets volume and
 * rate and starts speaking. The queue, synthesizer, silent flag and rate are all static, so every
 * instance shares them.
 */
using System;
using System.Speech.Synthesis;
namespace EVVETIA.GEN.Tools
{
    [Serializable]
    public class CAudioFeedback
    {
        private static SpeechSynthesizer voice;

        /// <summary>
        /// Because the queue and voice are static, building a new instance disposes the previous
        /// ones and replaces them for all instances.
        /// </summary>
        public CAudioFeedback()
        {
            if (TextToPlayQueue != null) TextToPlayQueue.Dispose();
            if (voice != null) voice.Dispose();
            TextToPlayQueue = new CQueueManager(PlayTextCallback);
            TextToPlayQueue.PumpMessages(true);
            voice = new SpeechSynthesizer();
        }
        public void Dispose()
        { 
            TextToPlayQueue.Dispose();
            voice.Dispose();
        }
        /// <summary>
        /// PlayText reads Rate each time it speaks, so a new value applies to the next message
        /// taken from the queue.
        /// </summary>
        public void SetRate(int iRateVal)
        {
            CAudioFeedback.Rate = iRateVal;
        }
        public void SetSilent(bool bVal)
        {
            bSilent = bVal;
        }
        /// <summary>
        /// While silent, text is dropped rather than held for later playback.
        /// </summary>
        public void Play(string sText)
        {
            if (!bSilent)
            {
                TextToPlayQueue.EnqueueMessage(sText);
            }
        }

        private static void PlayText(string sTextToPlay)
        {
            try
            {

                lock ("TexyPlaySync")
                {
                    voice.Volume = 100;  // (0-100)
                    voice.Rate = Rate;     // (-10-10)
                    // SpeakAsync returns without waiting for the speech to end, and any exception
                    // is swallowed by the empty catch.
                    voice.SpeakAsync(sTextToPlay);
                }
            }
            catch { }
        }

        private static void PlayTextCallback(object TextToPlayObj)
        {
           PlayText((string)TextToPlayObj);
        }

        static private CQueueManager TextToPlayQueue = null;
        private static bool bSilent = false;

        private static int Rate = 2;    //Speed: [-10,10], -10 slowest, 10 fastest
    }
}
