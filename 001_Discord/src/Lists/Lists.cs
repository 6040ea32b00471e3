/*
 * Small helper types: structs that keep four or eight values inline behind a switch-based indexer,
 * a stack-backed pool that reuses instances and makes new ones when it runs dry, and a queue
 * element that orders index/weight pairs by weight. None of these types refers to another, so each
 * can be changed on its own.
 */
using System;
using System.Collections.Generic;

namespace Discord.Lists
{
	/// <summary>
	/// Holds four values as separate fields rather than an array, so the storage lives inside the
	/// struct and assigning or passing it copies all four values.
	/// </summary>
	public struct FixedArray4<T> where T : struct
	{
		private T _value0;
		private T _value1;
		private T _value2;
		private T _value3;

		public T this[int index]
		{
			get
			{
				// Valid indexes are 0 to 3; any other value, including a negative one, throws
				// IndexOutOfRangeException instead of wrapping.
				switch (index)
				{
					case 0:
						return this._value0;
					case 1:
						return this._value1;
					case 2:
						return this._value2;
					case 3:
						return this._value3;
					default:
						throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0:
						this._value0 = value;
						break;
					case 1:
						this._value1 = value;
						break;
					case 2:
						this._value2 = value;
						break;
					case 3:
						this._value3 = value;
						break;
					default:
						throw new IndexOutOfRangeException();
				}
			}
		}
	}

	/// <summary>
	/// Same inline layout as FixedArray4, widened to eight fields; valid indexes are 0 to 7.
	/// </summary>
	public struct FixedArray8<T> where T : struct
	{
		private T _value0;
		private T _value1;
		private T _value2;
		private T _value3;
		private T _value4;
		private T _value5;
		private T _value6;
		private T _value7;

		public T this[int index]
		{
			get
			{
				switch (index)
				{
					case 0:
						return this._value0;
					case 1:
						return this._value1;
					case 2:
						return this._value2;
					case 3:
						return this._value3;
					case 4:
						return this._value4;
					case 5:
						return this._value5;
					case 6:
						return this._value6;
					case 7:
						return this._value7;
					default:
						throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0:
						this._value0 = value;
						break;
					case 1:
						this._value1 = value;
						break;
					case 2:
						this._value2 = value;
						break;
					case 3:
						this._value3 = value;
						break;
					case 4:
						this._value4 = value;
						break;
					case 5:
						this._value5 = value;
						break;
					case 6:
						this._value6 = value;
						break;
					case 7:
						this._value7 = value;
						break;
					default:
						throw new IndexOutOfRangeException();
				}
			}
		}
	}

	/// <summary>
	/// Items come back out last-in, first-out, and Count reports only the idle items held in the
	/// stack, not the ones handed out.
	/// </summary>
	public class Pool<T> where T : new()
	{
		private readonly Stack<T> _stack;

		public Pool()
		{
			this._stack = new Stack<T>();
		}

		/// <summary>
		/// Pre-fills the stack with size new instances, so the first size fetches need no
		/// construction; a size of 0 gives an empty pool.
		/// </summary>
		public Pool(int size)
		{
			this._stack = new Stack<T>(size);

			for (int i = 0; i < size; i++)
			{
				this._stack.Push(new T());
			}
		}

		public int Count
		{
			get { return this._stack.Count; }
		}

		public void Clear()
		{
			this._stack.Clear();
		}

		public T Fetch()
		{
			// An empty pool builds a fresh instance instead of failing, so Fetch always returns an
			// item.
			return this._stack.Count > 0 ? this._stack.Pop() : new T();
		}

		public void Insert(T item)
		{
			// No duplicate check: inserting the same item twice lets two later fetches return that
			// one instance.
			this._stack.Push(item);
		}
	}

	/// <summary>
	/// Orders entries by weight only, so two entries with equal weights compare as 0 even if their
	/// indexes differ.
	/// </summary>
	public struct QueueElement : IComparable<QueueElement>, IComparer<QueueElement>
	{
		/// <summary>
		/// Default value, with index 0 and weight 0.
		/// </summary>
		public static QueueElement Empty;
		public uint index;
		public float weight;

		public QueueElement(uint i, float val)
		{
			this.index = i;
			this.weight = val;
		}

		public int CompareTo(QueueElement obj)
		{
			QueueElement te = obj;

			// Weights 2.5 against 1.0 give 1, and 1.0 against 2.5 give -1. If either weight is
			// NaN, both tests fail and the result is 0, so NaN ties with everything.
			if (this.weight > te.weight)
			{
				return 1;
			}

			if (this.weight < te.weight)
			{
				return -1;
			}

			return 0;
		}

		public int Compare(QueueElement x, QueueElement y)
		{
			if (x.weight > y.weight)
			{
				return 1;
			}

			if (x.weight < y.weight)
			{
				return -1;
			}

			return 0;
		}
	}
}
