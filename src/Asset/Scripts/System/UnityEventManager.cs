/*
 * Keeps one multicast delegate per pair of delegate type and event name in a static dictionary.
 * The StartListening methods combine a listener into it, the StopListening methods take one out,
 * and each Trigger method invokes the delegate stored for its own Action type. A listener only
 * hears triggers of its own argument type, so an Action<int> listener on "X" is not called by
 * TriggerEvent("X").
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The game's event bus: listeners by event name, one list per argument type (none, int, string, bool, GameObject, packet).
public class UnityEventManager
{
	/// <summary>
	/// Keyed by the delegate type's name followed by the event name; a value becomes null once
	/// every listener of its key has been removed.
	/// </summary>
	static Dictionary<string, Delegate> _listeners = new Dictionary<string, Delegate>();

	static void Add(string eventName, Delegate listener)
	{
		// The runtime type of an Action<string> listener is Action<string> itself, so this key
		// equals the one Get<Action<string>> builds. Adding the same listener twice makes it run
		// twice per trigger.
		string key = listener.GetType() + eventName;
		Delegate current;
		_listeners.TryGetValue(key, out current);
		_listeners[key] = Delegate.Combine(current, listener);
	}

	static void Remove(string eventName, Delegate listener)
	{
		string key = listener.GetType() + eventName;
		Delegate current;
		if (_listeners.TryGetValue(key, out current))
		{
			// Delegate.Remove takes out the last occurrence of the listener and leaves the
			// delegate unchanged when the listener is not in it.
			_listeners[key] = Delegate.Remove(current, listener);
		}
	}

	static T Get<T>(string eventName) where T : class
	{
		Delegate current;
		_listeners.TryGetValue(typeof(T) + eventName, out current);
		return current as T;
	}

	public static void StartListening(string eventName, Action listener) { Add(eventName, listener); }
	public static void StopListening(string eventName, Action listener) { Remove(eventName, listener); }
	public static void StartListeningIntEvent(string eventName, Action<int> listener) { Add(eventName, listener); }
	public static void StopListeningIntEvent(string eventName, Action<int> listener) { Remove(eventName, listener); }
	public static void StartListeningStringEvent(string eventName, Action<string> listener) { Add(eventName, listener); }
	public static void StopListeningStringEvent(string eventName, Action<string> listener) { Remove(eventName, listener); }
	public static void StartListeningGoEvent(string eventName, Action<GameObject> listener) { Add(eventName, listener); }
	public static void StopListeningGoEvent(string eventName, Action<GameObject> listener) { Remove(eventName, listener); }
	public static void StartListeningPacketEvent(string eventName, Action<SCPacket> listener) { Add(eventName, listener); }
	public static void StopListeningPacketEvent(string eventName, Action<SCPacket> listener) { Remove(eventName, listener); }

	/// <summary>
	/// Delegates are immutable, so listeners added or removed during a trigger count from the next
	/// trigger on; an exception in one listener stops the ones after it.
	/// </summary>
	public static void TriggerEvent(string eventName)
	{
		Action listeners = Get<Action>(eventName);
		if (listeners != null)
		{
			listeners();
		}
	}

	public static void TriggerIntEvent(string eventName, int value)
	{
		Action<int> listeners = Get<Action<int>>(eventName);
		if (listeners != null)
		{
			listeners(value);
		}
	}

	public static void TriggerStringEvent(string eventName, string value)
	{
		Action<string> listeners = Get<Action<string>>(eventName);
		if (listeners != null)
		{
			listeners(value);
		}
	}

	public static void TriggerBoolEvent(string eventName, bool value)
	{
		Action<bool> listeners = Get<Action<bool>>(eventName);
		if (listeners != null)
		{
			listeners(value);
		}
	}

	public static void TriggerPacketEvent(string eventName, SCPacket packet)
	{
		Action<SCPacket> listeners = Get<Action<SCPacket>>(eventName);
		if (listeners != null)
		{
			listeners(packet);
		}
	}
}
