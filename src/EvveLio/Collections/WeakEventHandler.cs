using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvveLio.Collections
{
	/// <summary>
	/// Implements the weak event handler pattern.
	/// See http://en.csharp-online.net/Implementing_the_Weak_Event_Handler_Pattern
	/// for an in-depth discussion of this pattern.
	/// </summary>
	/// <typeparam name="TEventArgs">
	/// Event arguments of the event.
	/// </typeparam>
	public class WeakEventHandler<TEventArgs> : WeakEventHandlerInternal<TEventArgs> where TEventArgs : EventArgs
	{
		/// <summary>
		/// Built once, so the implicit conversion returns the same delegate every time.
		/// </summary>
		private EventHandler<TEventArgs> substituteHandler;

		public WeakEventHandler(EventHandler<TEventArgs> strongEventHandler)
			: base(strongEventHandler)
		{
			// The delegate targets the weak reference object, not the listener, so a source
			// holding it keeps only that object alive.
			substituteHandler = new EventHandler<TEventArgs>(weakEventHandler.IntermediateEventHandler);
		}

		public static implicit operator EventHandler<TEventArgs>(WeakEventHandler<TEventArgs> weakEventHandler)
		{
			return weakEventHandler.substituteHandler;
		}
	}

	public class WeakEventHandlerInternal<TEventArgs> : IWeakEventHandler where TEventArgs : EventArgs
	{
		protected WeakReferenceToEventHandler<TEventArgs> weakEventHandler;
		private EventHandler<TEventArgs> strongEventHandler; 

		internal WeakEventHandlerInternal(EventHandler<TEventArgs> strongEventHandler)
		{
			// Kept so that Equals can compare against it. It also keeps the delegate reachable for
			// as long as this wrapper is.
			this.strongEventHandler = strongEventHandler;
			weakEventHandler = new WeakReferenceToEventHandler<TEventArgs>(strongEventHandler);
		}

		public static implicit operator EventHandler<TEventArgs>(WeakEventHandlerInternal<TEventArgs> value)
		{
			// Creates a new delegate on each conversion. Delegates with the same method and target
			// compare equal, so an event remove using another converted value still matches.
			return new EventHandler<TEventArgs>(value.weakEventHandler.IntermediateEventHandler);
		}

		public void AddHandler(object eventSource, string eventName)
		{
			weakEventHandler.AddHandler(eventSource, eventName);
		}

		public void RemoveHandler()
		{
			weakEventHandler.RemoveHandler();
		}

		public bool Equals(object eventSource, string eventName, EventHandler<TEventArgs> eventHandler)
		{
			// The source is compared by reference. Once the source is collected, EventSource is
			// null and never matches.
			return   weakEventHandler.EventSource == eventSource
				&& weakEventHandler.EventName == eventName
				&& eventHandler.Equals(strongEventHandler);
		}
	}

	/// <summary>
	/// Implements event handler as a weak reference. Meaning the caller is not  
	/// responsible for remembering to remove the handler, thus avoiding some unfortunate
	/// situations where it would be impossible to remove.
	/// </summary>
	/// <typeparam name="TEventArgs">
	/// Event arguments of the event.
	/// </typeparam>
	public class WeakReferenceToEventHandler<TEventArgs> : WeakReference where TEventArgs : EventArgs
	{
		private WeakReference weakReferenceToEventSource;
		private string eventName;

		public WeakReferenceToEventHandler(EventHandler<TEventArgs> eventHandler) : base(eventHandler)
		{}

		public void IntermediateEventHandler(object sender, TEventArgs e)
		{
			// Read once into a local so the target cannot be collected between the null check and
			// the call.
			EventHandler<TEventArgs> eventHandler = EventHandler;
			if(eventHandler != null) {
				eventHandler(sender, e);
			} else	{
				// The listener has been collected, so this unsubscribes and the source stops
				// calling this object.
				RemoveHandler();
			}
		}

		public void AddHandler(object eventSource, string eventName)
		{
			this.eventName = eventName;
			weakReferenceToEventSource = new WeakReference(eventSource);
			// GetEvent returns null for an unknown or non-public event name, and the next line
			// then throws.
			EventInfo eventInfo = eventSource.GetType().GetEvent(eventName);
			// The event's delegate type must be exactly EventHandler<TEventArgs>, or
			// AddEventHandler throws.
			eventInfo.AddEventHandler(eventSource, new EventHandler<TEventArgs>(IntermediateEventHandler));
		}

		public void RemoveHandler()
		{
			if (weakReferenceToEventSource == null)
				return;
			object target = weakReferenceToEventSource.Target;
			if(target != null)
			{	
				EventInfo eventInfo = target.GetType().GetEvent(eventName);
				// A new delegate equal to the one added, so the source's remove accessor finds and
				// removes it.
				eventInfo.RemoveEventHandler(target, new EventHandler<TEventArgs>(IntermediateEventHandler));
			}
		}
	
		public EventHandler<TEventArgs> EventHandler {
			get { return Target as EventHandler<TEventArgs>; }
		}

		public object EventSource {
			get { 
				if(weakReferenceToEventSource != null) {
					return weakReferenceToEventSource.Target;
				}
				return null;
			}
		}

		public string EventName {
			get { return eventName; }
		}
	}
		
	/// <summary>
	/// Represent a weak event handler factory. It stores a reference to every handler
	/// that it has created. Its destructor is to ensure to call Dispose every handler.
	/// </summary>
	public class WeakEventHandlerFactory
	{
		/// <summary>
		/// Stores a weak and string event handler using a hashcode as key.
		/// It usualy stores no more than one weak and string event handler.
		/// The hashcode corresponds to the hashcode of the event source and
		/// is there for quick search.
		/// </summary>
		private Dictionary<int, List<IWeakEventHandler>> weakAndStrongEventHandlers;

		public WeakEventHandlerFactory()
		{
			weakAndStrongEventHandlers = new Dictionary<int, List<IWeakEventHandler>>();
		}

		public void AddWeakHandler<TEventArgs>(object eventSource, string eventName, EventHandler<TEventArgs> strongEventHandler) where TEventArgs : EventArgs
		{
			WeakEventHandlerInternal<TEventArgs> weakEventHandler = new WeakEventHandlerInternal<TEventArgs>(strongEventHandler);
			weakEventHandler.AddHandler(eventSource, eventName);
			
			// Add the weak event handler to a dictionary using a key. 
			int hashcode = eventSource.GetHashCode();
			if(weakAndStrongEventHandlers.ContainsKey(hashcode)) {
				weakAndStrongEventHandlers[hashcode].Add(weakEventHandler);
			} else {
				List<IWeakEventHandler> newRange = new List<IWeakEventHandler>();
				newRange.Add(weakEventHandler);
				weakAndStrongEventHandlers.Add(hashcode, newRange);
			}
		}

		public bool RemoveWeakHandler<TEventArgs>(object eventSource, string eventName, EventHandler<TEventArgs> strongEventHandler) where TEventArgs : EventArgs
		{
			bool removed = false;
			int hashcode = eventSource.GetHashCode();
			if(weakAndStrongEventHandlers.ContainsKey(hashcode)) {
				List<IWeakEventHandler> weakAndStrongEventHandlerList = weakAndStrongEventHandlers[hashcode];
				for(int index = 0; index < weakAndStrongEventHandlerList.Count; index++)
				{
					WeakEventHandlerInternal<TEventArgs> weakEventHandler = weakAndStrongEventHandlerList[index] as WeakEventHandlerInternal<TEventArgs>;
					if(weakEventHandler != null && weakEventHandler.Equals(eventSource, eventName, strongEventHandler))
					{
						removed = true;
						weakEventHandler.RemoveHandler();
						weakAndStrongEventHandlerList.Remove(weakEventHandler);
						// Steps back so that the element shifted into this index is also checked.
						index--;
						
						if(weakAndStrongEventHandlerList.Count < 1) {
							// Remove the dictionary item, if the list becomes empty.
							weakAndStrongEventHandlers.Remove(hashcode);
						}
					}
				}
			}
			return removed;
		}
		
		public void RemoveAllHandlers()
		{
			foreach(List<IWeakEventHandler> handlers in weakAndStrongEventHandlers.Values) {
				foreach(IWeakEventHandler handler in handlers) {
					handler.RemoveHandler();
				}
			}
			weakAndStrongEventHandlers.Clear();
		}

		/// <summary>
		/// Runs on the finalizer thread and unsubscribes from every source that is still alive.
		/// </summary>
		~WeakEventHandlerFactory()
		{
			RemoveAllHandlers();
		}
	}
}
