/*
 * Acts as the broad phase's pair callback. During Commit, PairAdded creates a pooled Contact plus
 * up to two pooled ContactEdges, linked into each qualifying body's contact list. Collide walks
 * ContactList and destroys contacts whose bodies sleep, are both static, no longer share collision
 * bits or no longer overlap. Destroy unlinks the contact and its edges and returns them to the
 * pools. Contacts and edges carry their own LinkedListNode, so linking and unlinking never
 * allocates.
 */
using System;
using System.Collections.Generic;
using Discord.Collisions.Common;
using Discord.Lists;
using Microsoft.Xna.Framework;

namespace Discord.Collisions
{
	public class ContactManager : PairCallback, IDisposable
	{
		public Pool<ContactEdge> ContactEdgePool = new Pool<ContactEdge>();
		private readonly Pool<Contact> _contactPool = new Pool<Contact>();
		public BroadPhase BroadPhase;
		public int ContactCount;
		public LinkedList<Contact> ContactList;
		public ContactManager(AABB worldBounds)
		{
			BroadPhase = new BroadPhase(worldBounds, this);
			ContactList = new LinkedList<Contact>();
			ContactCount = 0;
		}

		public void Destroy(Contact c)
		{
			Polygon fixtureA = c.GetPolyA;
			Polygon fixtureB = c.GetPolyB;


			Body bodyA = fixtureA.GetBody;
			Body bodyB = fixtureB.GetBody;

			ContactList.Remove(c.LinkedListNode);
			if (c.NodeA != null)
			{
		
				LinkedList<ContactEdge> edgeList = bodyA.GetContactList();
				if (edgeList != null)
				{
					// LinkedList.Remove throws if the node belongs to another list, so the edge is
					// unlinked and pooled only when it is still in this body's list.
					if (c.NodeA.LinkedListNode.List == edgeList)
					{
						edgeList.Remove(c.NodeA.LinkedListNode);
						ContactEdgePool.Insert(c.NodeA.LinkedListNode.Value);
					}
				}
			}

			if (c.NodeB != null)
			{
				LinkedList<ContactEdge> edgeList = bodyB.GetContactList();
				if (edgeList != null)
				{
					if (c.NodeB.LinkedListNode.List == edgeList)
					{
						edgeList.Remove(c.NodeB.LinkedListNode);
						ContactEdgePool.Insert(c.NodeB.LinkedListNode.Value);
					}
				}
			}

			// The contact goes back to the pool with its node fields intact; PairAdded overwrites
			// them on reuse.
			_contactPool.Insert(c);
		}

		public void FindNewContacts()
		{
			BroadPhase.Commit();
		}

		public void Collide()
		{
			LinkedListNode<Contact> c = ContactList.First;
			LinkedListNode<Contact> next;
			for (; c != null; c = next)
			{
				// Next must be read first: Destroy removes c from ContactList, after which c.Next
				// no longer leads onward.
				next = c.Next;
				Contact contact = c.Value;
				Polygon fixtureA = contact.GetPolyA;
				Polygon fixtureB = contact.GetPolyB;
				Body bodyA = fixtureA.GetBody;
				Body bodyB = fixtureB.GetBody;

				if (bodyA.IsSleeping || bodyB.IsSleeping)
				{
					Destroy(contact);
					continue;
				}

				if (bodyA.IsStatic && bodyB.IsStatic)
				{
					Destroy(contact);
					continue;
				}

				// A contact is dropped only when neither polygon's CollidesWith mask shares a bit
				// with the other's Type.
				if (((fixtureA.CollidesWith & fixtureB.Type) == 0) && (fixtureB.CollidesWith & fixtureA.Type) == 0)
				{
					Destroy(contact);
					continue;
				}

				int indexA = fixtureA.ProxyId;
				int indexB = fixtureB.ProxyId;

				// Proxies whose bounds no longer overlap lose their contact.
				bool overlap = BroadPhase.TestOverlap(indexA, indexB);

				if (overlap == false)
				{
					Destroy(contact);
					continue;
				}
			}
		}


		/// <summary>
		/// Returns null for pairs on the same body. Otherwise it decides each side separately. Body
		/// B gets an edge when it is awake and not static, its polygon's CollidesWith holds every
		/// bit of A's Type, and A's Type is non-zero; A mirrors this. If either body already has an
		/// edge to the other, the pair is rejected, so there is at most one contact per linked body
		/// pair. A static body never gets an edge, but it can be the Other of one.
		/// </summary>
		public override Contact PairAdded(Polygon proxyUserData1, Polygon proxyUserData2)
		{
				Polygon fixtureA = proxyUserData1;
			Polygon fixtureB = proxyUserData2;

			Body bodyA = fixtureA.GetBody;
			Body bodyB = fixtureB.GetBody;

			if (bodyA == bodyB)
			{
				return null;
			}

			bool COLLISION_A = false;
			bool COLLISION_B = false;
			
			
			if (!bodyB.IsSleeping && !bodyB.IsStatic)
			{
				if ((fixtureB.CollidesWith & fixtureA.Type) == fixtureA.Type)
				{
					if (fixtureA.Type != 0)
					{
						for (LinkedListNode<ContactEdge> edge = bodyB.GetContactList().First;
							edge != null;
							edge = edge.Next)
						{
							if (edge.Value.Other == bodyA) return null;
						}

						COLLISION_B = true;
					}
				}
			}


			if (!bodyA.IsSleeping && !bodyA.IsStatic)
			{
				if ((fixtureA.CollidesWith & fixtureB.Type) == fixtureB.Type)
				{
					if (fixtureB.Type != 0)
					{
						for (LinkedListNode<ContactEdge> edge = bodyA.GetContactList().First;
							edge != null;
							edge = edge.Next)
						{
							if (edge.Value.Other == bodyB)
							{
								return null;
							}
						}

						COLLISION_A = true;
					}
				}
			}


			if (COLLISION_A || COLLISION_B)
			{
				// A contact exists only if at least one side qualified; the side that did not
				// keeps a null node.
				Contact c = _contactPool.Fetch();
				c.Create(fixtureA, fixtureB);

				ContactList.AddFirst(c.LinkedListNode);

				if (COLLISION_A)
				{
					ContactEdge node1 = ContactEdgePool.Fetch();
					node1.Other = bodyB;
					node1.Poly = fixtureB;
					node1.contact = c;
					// An edge on A records the body and polygon it touches, which
					// DynamicBody.Update walks to resolve overlaps.
					bodyA.ContactList.AddFirst(node1.LinkedListNode);
					c.NodeA = node1;
				}
				else
				{
					c.NodeA = null;
				}

				if (COLLISION_B)
				{
					ContactEdge node2 = ContactEdgePool.Fetch();
					node2.Other = bodyA;
					node2.Poly = fixtureA;
					node2.contact = c;
					bodyB.ContactList.AddFirst(node2.LinkedListNode);
					c.NodeB = node2;
				}
				else
				{
					c.NodeB = null;
				}

				return c;
			}

			return null;
		}

		public override void PairRemoved(Polygon proxyUserData1, Polygon proxyUserData2, Contact pairUserData)
		{
		}

		public void Dispose()
		{
			ContactList.Clear();
			BroadPhase.Dispose();
			_contactPool.Clear();
			ContactEdgePool.Clear();
			ContactCount = 0;
		}
	}
}
