/*
 * Plays tones through the Win32 Beep function. TestSpeaker plays a fixed scale of base frequencies
 * over several octaves, and AsyncBeep plays a single tone on a background thread so that the
 * caller is not blocked.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Plays tones on the PC speaker
    /// </summary>
    public class mySpeaker
    {
        // Defined Constants
        public static readonly double Dow = 32;
        /// <summary>
        /// Each step multiplies by 1.0595, close to the twelfth root of two, so the exponents 2, 4,
        /// 5, 7, 9 and 11 give the semitone offsets of a major scale above 32 Hz.
        /// </summary>
        public static readonly double Re = 32 * Math.Pow(1.0595, 2);
        public static readonly double Mi = 32 * Math.Pow(1.0595, 4);
        public static readonly double Fa = 32 * Math.Pow(1.0595, 5);
        public static readonly double Sol = 32 * Math.Pow(1.0595, 7);
        public static readonly double La = 32 * Math.Pow(1.0595, 9);
        public static readonly double Si = 32 * Math.Pow(1.0595, 11);

        // DLL Import
        [DllImport("kernel32.dll")]
        public static extern bool Beep(int freq, int dur);

        // static functions
        // Beep a melody using the speaker
        public static void TestSpeaker()
        {
            // The octaves run from 5 down to 1, so Dow plays at 32 × 32 = 1024 Hz first and at 32
            // × 2 = 64 Hz last; the 35 beeps of 100 ms each block the caller for about 3.5
            // seconds.
            for (double iOct = 5; iOct > 0; iOct--)
            {
                Beep((int)(Dow * Math.Pow(2, iOct)), 100);
                Beep((int)(Re * Math.Pow(2, iOct)), 100);
                Beep((int)(Mi * Math.Pow(2, iOct)), 100);
                Beep((int)(Fa * Math.Pow(2, iOct)), 100);
                Beep((int)(Sol * Math.Pow(2, iOct)), 100);
                Beep((int)(La * Math.Pow(2, iOct)), 100);
                Beep((int)(Si * Math.Pow(2, iOct)), 100);
            }
        }

        // Threaded beep : won't freeze
        // Prepare the thread and launch it
        public static void AsyncBeep(int Frequence, int Duree)
        {
            Thread t;
            // A ThreadStart delegate takes no arguments, so the frequency and duration are passed
            // in a Beeper instance.
            Beeper b = new Beeper(Frequence, Duree);
            t = new Thread(new ThreadStart(b.Beeping));
            // A background thread does not keep the process alive while a long tone plays.
            t.IsBackground = true;
            t.Start();
        }

        // Beep the speaker
        private class Beeper
        {
            public int Frequence;
            public int Duree;

            public void Beeping()
            {
                Beep(Frequence, Duree);
            }

            public Beeper(int Frequence, int Duree)
            {
                this.Frequence = Frequence;
                this.Duree = Duree;
            }
        }
    }
}
