/*
 * Holds generic numeric helpers. LinearGraph keeps points sorted by x and returns y by linear
 * interpolation between neighbours. Outside the range it holds the end values, and it returns the
 * default value when it has no points. Clamp, Max and Min choose values through IComparable
 * comparisons.
 */
using System;
using System.Collections.Generic;

namespace dorvevia
{
	class numerical
	{
		public class LinearGraph<T,U> where T:struct, IComparable where U:struct, IComparable
		{
			public struct POINT
			{
				public T x;
				public U y;
			}

			public LinearGraph(U defaultValue)
			{
				this.listPoint = new List<POINT>();
				this.defaultValue = defaultValue;
				this.zero = defaultValue;
			}
			public LinearGraph(U defaultValue, U zero)
			{
				this.listPoint = new List<POINT>();
				this.defaultValue = defaultValue;
				this.zero = zero;
			}




			U defaultValue;
			U zero;
			List<POINT> listPoint;

			public void Add(T x, U y)
			{
				// A point whose x equals an existing x is ignored, so the first y given for any x
				// is kept; the list is re-sorted after each insert.
				foreach(var v in this.listPoint)
				{
					if (v.x.CompareTo(x) == 0)
					{
						return;
					}
				}
				POINT p;
				p.x = x;
				p.y = y;
				this.listPoint.Add(p);
				this.listPoint.Sort((POINT a, POINT b) => { return a.x.CompareTo( b.x); });
			}

			public U Get(T x)
			{
				if(this.listPoint.Count == 0)
				{
					return this.defaultValue;
				}
				else
				{
					for (int i = 0; i < this.listPoint.Count; i++)
					{
						// Finds the first point whose x is greater than the query. Example: with
						// points (0,10),(10,20), Get(5) stops at i=1, rate=0.5, and returns
						// 10+(20-10)*0.5=15.
						if (x.CompareTo(this.listPoint[i].x) < 0)
						{
							if(i == 0)
							{
								return this.listPoint[0].y;
							}
							else
							{
								dynamic rate = (double)((dynamic)x - (dynamic)this.listPoint[i - 1].x) / (double)((dynamic)this.listPoint[i].x - (dynamic)this.listPoint[i - 1].x);
								return (U)(this.listPoint[i - 1].y + ((dynamic)this.listPoint[i].y - (dynamic)this.listPoint[i - 1].y) * rate);
							}
						}
					}
					// Reached when x is at or beyond the last point's x, which returns the last y.
					return this.listPoint[this.listPoint.Count - 1].y;
				}
			}
		}

		public static Type Clamp<Type>(Type value, Type min, Type max) where Type : IComparable<Type>
		{
			// Min is tested first, so if min exceeds max, a value below min returns min.
			if(value.CompareTo(min) < 0)
			{
				value = min;
			}else if(value.CompareTo(max) > 0)
			{
				value = max;
			}
			return value;
		}
		public static Type Max<Type>(Type v1, Type v2) where Type : IComparable<Type>
		{
			if (v1.CompareTo(v2) > 0)
			{
				return v1;
			}
			else
			{
				return v2;
			}
		}
		public static Type Min<Type>(Type v1, Type v2) where Type : IComparable<Type>
		{
			// On a tie v2 is returned, as in Max.
			return v1.CompareTo(v2) < 0 ? v1 : v2;
		}
	}
}
