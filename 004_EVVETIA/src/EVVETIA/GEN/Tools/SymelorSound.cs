/*
 * Sounds tones through the Windows Beep call, which blocks until the tone ends. AsyncBeep hands
 * the frequency and duration to a small holder object and plays it on a background thread. The
 * caller returns at once, and a running tone does not keep the process alive. TestSpeaker plays a
 * seven-note scale from fixed note frequencies over five octaves, highest first.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace EVVETIA.GEN.Tools
{
	/// <summary>
	/// Plays tones on the system speaker.
	/// </summary>
	public class SymelorSound
	{
		[DllImport("kernel32.dll")]
		public static extern bool Beep(int freq, int dur);
		
		private class Beeper
		{ 
			public int Frequence,Duree;
			
			public Beeper(int Frequence, int Duree)
			{
				this.Frequence=Frequence;
				this.Duree=Duree;
			}
			
			public void Beeping()
			{
				Beep(Frequence,Duree);
			}
		}

		public static readonly double Dow = 32.0;
		/// <summary>
		/// Each power of 1.0595 is close to one semitone step; Re is two steps above 32, about
		/// 35.9.
		/// </summary>
		public static readonly double Re = 32.0 * System.Math.Pow(1.0595, 2);
		public static readonly double Mi = 32.0 * System.Math.Pow(1.0595, 4);
		public static readonly double Fa = 32.0 * System.Math.Pow(1.0595, 5);
		public static readonly double Sol = 32.0 * System.Math.Pow(1.0595, 7);
		public static readonly double La = 32.0 * System.Math.Pow(1.0595, 9);
		public static readonly double Si = 32.0 * System.Math.Pow(1.0595, 11);

		public static void TestSpeaker()
		{
			// Gamma runs from 5 down to 1, scaling the notes by 32 down to 2; for example, Dow at
			// Gamma 5 gives 1024 Hz.
			for (double Gamma = 5; Gamma > 0; Gamma--)
			{
				Beep((int)(Dow*System.Math.Pow(2,Gamma)), 100);
				Beep((int)(Re*System.Math.Pow(2,Gamma)), 100);
				Beep((int)(Mi*System.Math.Pow(2,Gamma)), 100);
				Beep((int)(Fa*System.Math.Pow(2,Gamma)), 100);
				Beep((int)(Sol*System.Math.Pow(2,Gamma)), 100);
				Beep((int)(La*System.Math.Pow(2,Gamma)), 100);
				Beep((int)(Si*System.Math.Pow(2,Gamma)), 100);
			}
		}

		/// <summary>
		/// This fuction allows for an Asynchronous Beep, as apposed to the 
		///  Beep Function.
		/// </summary>
		/// <param name="Frequence">Frequency.</param>
		/// <param name="Duree">duration in milliseconds</param>
		public static void AsyncBeep(int Frequence, int Duree)
		{
			Thread MyBeep;

			Beeper B = new Beeper(Frequence, Duree);
			MyBeep = new Thread(new ThreadStart(B.Beeping));
			MyBeep.IsBackground = true;
			MyBeep.Start();
		}
	}
}
