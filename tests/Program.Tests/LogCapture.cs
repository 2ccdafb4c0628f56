/*
 * Collects log messages from Application.logMessageReceivedThreaded between construction and
 * Dispose, each prefixed by its log type. That event can fire on other threads, so every access
 * locks the list and Lines returns a copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Records the log lines written while it is open, as "Type: text".</summary>
public sealed class LogCapture : IDisposable
{
	readonly List<string> lines = new List<string>();

	public LogCapture() { Application.logMessageReceivedThreaded += Got; }

	void Got(string text, string stack, LogType type) { lock (lines) lines.Add(type + ": " + text); }

	public List<string> Lines { get { lock (lines) return new List<string>(lines); } }

	public bool Has(string part) { return Lines.Exists(l => l.Contains(part)); }

	public void Dispose() { Application.logMessageReceivedThreaded -= Got; }
}
