/*
 * Declares a module context that returns a string value by name and executes a named action with
 * string arguments.
 */
using UnityEngine;
using System.Reflection;

namespace Module {
	public interface IModuleContext {
		string GetValue(string name);
		void Execute(string action, string[] args);
	}
}
