using System;
using System.Collections;
using System.Threading;

namespace Calranex.CtiOs.Util
{
	/// <summary>
	/// A worker thread with a FIFO. Each posted item is handed to ServiceQueue on the worker, in
	/// the order posted. FlushQ drops the items still waiting, hands ServiceQueue a null item and
	/// ends the worker.
	/// </summary>
	public abstract class QueueThread
	{
		private Thread		m_thread;
		private Queue		m_queue = new Queue();
		private bool		m_bFlushed;
		private string		m_name;
		protected LogManager m_log;

		public abstract void ServiceQueue(object objectEntry);

		public string Name
		{
			get { return m_name; }
			set { m_name = value; if (m_thread != null) m_thread.Name = value; }
		}

		public bool IsAlive { get { return m_thread != null && m_thread.IsAlive; } }

		public void Start()
		{
			m_thread = new Thread(new ThreadStart(Run));
			m_thread.Name = m_name;
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		public void Join() { if (m_thread != null) m_thread.Join(); }

		public void Post(object objectEntry)
		{
			lock (m_queue)
			{
				m_queue.Enqueue(objectEntry);
				Monitor.Pulse(m_queue);
			}
		}

		public void FlushQ()
		{
			lock (m_queue)
			{
				m_queue.Clear();
				m_bFlushed = true;
				Monitor.Pulse(m_queue);
			}
		}

		private void Run()
		{
			while (true)
			{
				object objectEntry;
				lock (m_queue)
				{
					while (m_queue.Count == 0 && !m_bFlushed) Monitor.Wait(m_queue);
					if (m_bFlushed) break;
					objectEntry = m_queue.Dequeue();
				}
				ServiceQueue(objectEntry);
			}
			ServiceQueue(null);
		}

		protected void LOG(int traceMask, string msg)
		{
			if (m_log == null) m_log = LogManager.Instance();
			if (m_log != null && m_log.IsTraceMaskEnabled(traceMask))
				m_log.Trace(traceMask, Utility_Methods.GetSimpleClassName(this) + "(" + GetHashCode() + ")." + msg);
		}
	}
}
