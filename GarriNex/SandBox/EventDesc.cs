/*
 * Holds one analytics event: a screen state, a category, an action, a label and a value, plus
 * three string maps that the sender merges into the outgoing request.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class EventDesc
	{
		private string state;
		private string event_category;
		private string event_action;
		private string event_label;
		private string event_value;

		/// <summary>
		/// Each value here is a whole JSON text, which UserDataAnalyzer gzips and Base64-encodes
		/// under its key rather than sending raw.
		/// </summary>
		private Dictionary<string, string> rest 			= new Dictionary<string, string>();
		private Dictionary<string, string> custom_dim		= new Dictionary<string, string>();
		private Dictionary<string, string> custom_metric	= new Dictionary<string, string>();
		
		public string State { set { state = value; } get { return state; } }
		public string EventCategory { set { event_category = value; } get { return event_category; } }
		public string EventAction { set { event_action = value; } get { return event_action; } }
		public string EventLabel { set { event_label = value; } get { return event_label; } }
		public string EventValue { set { event_value = value; } get { return event_value; } }

		/// <summary>
		/// Callers fill these maps in place, and their keys must not clash with the fixed request
		/// keys.
		/// </summary>
		public Dictionary<string, string> CustomDim { get { return custom_dim; } }
		public Dictionary<string, string> CustomMetric { get { return custom_metric; } }
		public Dictionary<string, string> Rest { get { return rest; } }
	}
}
