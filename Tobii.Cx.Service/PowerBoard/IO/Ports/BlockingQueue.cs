#region --- Using Directives ---

using System;
using System.Collections;

#endregion

namespace Tobii.Cx.Service.PowerBoard.IO.Ports
{
	public sealed class BlockingQueue : IDisposable
	{
		private readonly Queue _queue;
		private bool _disposed;
		private readonly object _syncRoot = new object();
		private int _consumerCount = 1;

		/// <summary>
		/// 	Constructor.
		/// </summary>
		public BlockingQueue(int capacity)
		{
			// Capacity is only the initial size; the queue grows as needed.
			_queue = new Queue(capacity);
		}

		/// <summary>
		/// 	Constructor.
		/// </summary>
		public BlockingQueue() : this(16)
		{
		}

		/// <summary>
		/// 	Gets or sets the amount of consumers currently waiting for the queue to contain an object.
		/// </summary>
		/// <remarks>
		/// 	When the queue is disposed an object will be Enqueued for ever Consumer to make sure they will stop
		/// 	waiting and return null.
		/// </remarks>
		public int ConsumerCount
		{
			get
			{
			    lock (_syncRoot)
					return _consumerCount;
			}
			set
			{
				lock (_syncRoot)
				{
					if (value == 0)
						throw new ArgumentException("The queue can not have 0 consumers");
					_consumerCount = value;
				}
			}
		}

		/// <summary>
		/// 	Gets the count of the queue.
		/// </summary>
		public int Count
		{
			get
			{
				lock (_syncRoot)
					return _queue.Count;
			}
		}

		/// <summary>
		/// 	Removes all objects from the queue.
		/// </summary>
		public void Clear()
		{
			lock (_syncRoot)
				_queue.Clear();
		}

		/// <summary>
		/// 	Checks if an object is allready in the queue.
		/// </summary>
		/// <returns>True if found.</returns>
		public bool Contains(object item)
		{
			lock (_syncRoot)
				return _queue.Contains(item);
		}

		/// <summary>
		/// 	Adds an object to the queue.
		/// </summary>
		/// <param name="item">Object to be added.</param>
		public void Enqueue(object item)
		{
			lock (_syncRoot)
			{
				_queue.Enqueue(item);
				System.Threading.Monitor.Pulse(_syncRoot);
			}
		}

		/// <summary>
		/// 	Takes the first object from the queue.
		/// </summary>
		/// <remarks>Calling code will block untill there is an object in the queue.</remarks>
		/// <returns>An object, null if the queue has been disposed.</returns>
		public object Dequeue()
		{
			lock (_syncRoot)
			{
				// The count is rechecked in a loop because a woken thread may find the item
				// already taken by another consumer.
				while (_queue.Count == 0)
				{
					if (_disposed)
						return null;
				    System.Threading.Monitor.Wait(_syncRoot);
				}
				return _queue.Dequeue();
			}
		}

		/// <summary>
		/// 	Disposes the queue, any waiting consumers will return null.
		/// </summary>
		public void Dispose()
		{
			lock (_syncRoot)
			{
				if (!_disposed)
				{
					_disposed = true;
					// Monitor locks are reentrant, so ConsumerCount and Enqueue can run inside
					// this lock. Each null pulses one waiter, so every consumer wakes and returns
					// null after any items already queued.
					for (int i = 0; i < ConsumerCount; i++)
						Enqueue(null);
				}
			}
		}
	}
}
