/*
 * Converts a raw AD reading into a value by interpolating between two neighbouring calibration
 * points held in Curves. AD2Value picks the method from Flag: CurveType.Line interpolates linearly
 * in AD, and every other type interpolates linearly in ln(AD). The AD2ValueFlag argument chooses
 * whether the AD or the RevisedAD column is searched. SetRevised copies the revised column over AD
 * for every point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;
using System.ComponentModel;
using Misc;

namespace LANROTEC.Thick.Base.Common
{
	public class CurveCore
	{
		public CurveType Flag;
		public List<CurveCell> Curves;

		public event PropertyChangedEventHandler PropertyChanged;
		public void SetRevised()
		{
			for (int i = 0; i < Curves.Count(); i++)
			{
				Curves[i].AD = Curves[i].RevisedAD;
			}
		}

		/// <summary>
		/// Needs at least two points and a non-negative reading, and returns -1 otherwise; a zero
		/// reading is raised to 1 so Math.Log stays finite. The search expects AD to fall as the
		/// index rises and stops at the first point whose AD is at or below the reading.
		/// </summary>
		private int AD2Value_E(int ad, AD2ValueFlag flag)
		{
			if (Curves.Count < 2) return -1;
			if (ad < 0) return -1;

			if (ad == 0)
				ad = 1;

			int i;
			if (flag == AD2ValueFlag.NoRevised)
			{
				for (i = 0; i < Curves.Count; i++)
				{
					if (ad < Curves[i].AD) { continue; }
					break;
				}
			}
			else
			{
				for (i = 0; i < Curves.Count; i++)
				{
					if (ad < Curves[i].RevisedAD) { continue; }
					break;
				}
			}


			// Clamping the index into 1..Count-1 makes sure a segment i-1..i exists, so readings
			// beyond either end extrapolate along the first or last segment.
			if (i >= Curves.Count) i = Curves.Count - 1;
			if (i == 0)
				i = 1;

			int rtnval;
			if (flag == AD2ValueFlag.NoRevised)
			{
				double x1 = Math.Log(Curves[i].AD);
				double x2 = Math.Log(Curves[i - 1].AD);
				double dy = Curves[i].Value - Curves[i - 1].Value;
				double dx = x1 - x2;
				double a = dy / dx;
				// Fits value = a·ln(AD) + b through the two points, and the int cast truncates
				// toward zero. Example: points (AD 1000, value 0) and (AD 100, value 100) with
				// reading 316 stop at i = 1, give a ≈ -43.4 and b ≈ 300, and return 50.
				double b = Curves[i - 1].Value - Math.Log(Curves[i - 1].AD) * a;

				rtnval = (int)(Math.Log(ad) * a + b);
			}
			else
			{
				double x1 = Math.Log(Curves[i].RevisedAD);
				double x2 = Math.Log(Curves[i - 1].RevisedAD);
				double dy = Curves[i].Value - Curves[i - 1].Value;
				double dx = x1 - x2;
				double a = dy / dx;
				double b = Curves[i - 1].Value - Math.Log(Curves[i - 1].RevisedAD) * a;

				rtnval = (int)(Math.Log(ad) * a + b);
			}

			return rtnval;
		}

		private int AD2Value_Line(int ad, AD2ValueFlag flag)
		{
			if (Curves.Count < 2) return -1;
			if (ad < 0) return -1;

			if (ad == 0)
				ad = 1;

			int i;

			// The direction is taken from the first two points of the AD column even when the
			// revised column is searched. An ascending curve stops at the first point whose AD is
			// at or above the reading.
			bool descending = true;
			if (Curves[0].AD < Curves[1].AD)
				descending = false;

			if (flag == AD2ValueFlag.NoRevised)
			{
				if (descending)
				{
					for (i = 0; i < Curves.Count; i++)
					{
						if (ad < Curves[i].AD) { continue; }
						break;
					}
				}
				else
				{
					for (i = 0; i < Curves.Count; i++)
					{
						if (ad > Curves[i].AD) { continue; }
						break;
					}
				}

				if (i >= Curves.Count) i = Curves.Count - 1;
				if (i == 0) i = 1;

				double x1 = Curves[i].AD;
				double x2 = Curves[i - 1].AD;
				double dy = Curves[i].Value - Curves[i - 1].Value;
				double dx = x1 - x2;
				double a = dy / dx;
				// Example: points (AD 100, value 0) and (AD 300, value 200) with reading 250 are
				// ascending, stop at i = 1, give a = 1 and b = -100, and return 150.
				double b = Curves[i - 1].Value - Curves[i - 1].AD * a;

				int value = (int)(ad * a + b);
				return value;
			}
			else
			{
				if (descending)
				{
					for (i = 0; i < Curves.Count; i++)
					{
						if (ad < Curves[i].RevisedAD) { continue; }
						break;
					}
				}
				else
				{
					for (i = 0; i < Curves.Count; i++)
					{
						if (ad > Curves[i].RevisedAD) { continue; }
						break;
					}
				}

				if (i >= Curves.Count) i = Curves.Count - 1;
				if (i == 0) i = 1;

				double x1 = Curves[i].RevisedAD;
				double x2 = Curves[i - 1].RevisedAD;
				double dy = Curves[i].Value - Curves[i - 1].Value;
				double dx = x1 - x2;
				double a = dy / dx;
				double b = Curves[i - 1].Value - Curves[i - 1].RevisedAD * a;

				int value = (int)(ad * a + b);
				return value;
			}


		}

		public int AD2Value(int ad, AD2ValueFlag flag)
		{
			switch (this.Flag)
			{
				case CurveType.Line:
					{
						return AD2Value_Line(ad, flag);
					}
			}

			return AD2Value_E(ad, flag);
		}
	}
}
