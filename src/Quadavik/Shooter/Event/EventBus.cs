/*
 * A static publish–subscribe table that maps an action name to the callbacks run, in subscription
 * order, when that name is dispatched.
 */
using System;
using System.Collections.Generic;

namespace Quadavik.Shooter.Event
{
	public class EventBus
	{
		/// <summary>
		/// Created lazily on the first subscription; until then dispatch and removal do nothing.
		/// </summary>
		private static Dictionary<string, List<Action>> _listeners;

		public static void Dispatch(string action)
		{
			if (_listeners != null && _listeners.ContainsKey(action))
			{
				// A listener must not subscribe or unsubscribe for the same action while it runs,
				// since changing the list during this enumeration throws.
				foreach (Action listener in _listeners[action])
				{
					listener();
				}
			}
		}

		public static void AddListener(Action listener, string action)
		{
			if (_listeners == null)
			{
				_listeners = new Dictionary<string, List<Action>>();
			}

			if (!_listeners.ContainsKey(action))
			{
				_listeners.Add(action, new List<Action>());
			}
			// Duplicates are allowed; the same callback added twice runs twice.
			_listeners[action].Add(listener);
		}

		public static void RemoveListener(Action listener, string action)
		{
			// Removes only the first matching occurrence.
			if (_listeners != null && _listeners.ContainsKey(action) && _listeners[action].Contains(listener))
			{
				_listeners[action].Remove(listener);
			}
		}
	}
}
