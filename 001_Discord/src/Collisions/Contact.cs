/*
 * A Contact pairs two polygons with flag bits and links to the edge nodes that ContactManager
 * hangs on each body. Contacts are pooled, and Create re-points a reused instance at a new pair.
 */
using System;
using System.Collections.Generic;
using Discord.Lists;
using Microsoft.Xna.Framework;

namespace Discord.Collisions
{
	public class Contact
	{
		public ContactFlag Flags;
		public LinkedListNode<Contact> LinkedListNode;
		public ContactEdge NodeA;
		public ContactEdge NodeB;
		public float Toi;
		private Polygon _polyA;
		private Polygon _polyB;
		public Contact()
		{
			_polyA = null;
			_polyB = null;
			// The node is built once, so ContactManager can unlink and relink the contact in its
			// list without allocating.
			LinkedListNode = new LinkedListNode<Contact>(this);
		}

		public Contact(Polygon polyA, Polygon polyB)
		{
			_polyA = polyA;
			_polyB = polyB;

			Flags = 0;

			NodeA = null;
			NodeB = null;
			LinkedListNode = new LinkedListNode<Contact>(this);
		}

		public Polygon GetPolyA
		{
			get { return _polyA; }
		}

		public Polygon GetPolyB
		{
			get { return _polyB; }
		}

		public bool IsSolid()
		{
			// Solid only when neither the sensor bit nor the disabled bit is set.
			return (Flags & (ContactFlag.SensorFlag | ContactFlag.DisabledFlag)) == 0;
		}

		public void SetAsSensor(bool sensor)
		{
			if (sensor)
			{
				Flags |= ContactFlag.SensorFlag;
			}
			else
			{
				Flags &= ~ContactFlag.SensorFlag;
			}
		}

		public void Disable()
		{
			Flags |= ContactFlag.DisabledFlag;
		}

		public bool IsTouching()
		{
			return (Flags & ContactFlag.TouchingFlag) != 0;
		}

		public bool IsContinuous()
		{
			return (Flags & ContactFlag.ContinuousFlag) != 0;
		}

		public void FlagForFiltering()
		{
			Flags |= ContactFlag.FilterFlag;
		}

		/// <summary>
		/// Clears all flags for reuse from the pool. NodeA and NodeB are left for the caller,
		/// PairAdded, to assign.
		/// </summary>
		public void Create(Polygon polyA, Polygon polyB)
		{
			this._polyA = polyA;
			this._polyB = polyB;
			Flags = 0;
		}

		public static void Destroy(Contact contact)
		{
		}
	}
}
