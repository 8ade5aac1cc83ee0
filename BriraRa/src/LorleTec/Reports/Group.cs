/*
 * Models one level of a nested report grouping. Each group holds a key formula, its header and
 * footer sections and its child groups, and Load builds it from XML, recursing into nested group
 * elements. During a run, ResetState first primes every group with its current key value.
 * UpdateGroupKey then re-evaluates the keys and sets the header and footer change flags.
 * IsChangedHeader and IsChangedFooter combine a group's own flag with its ancestors', so a break
 * at an outer level also counts as a break at every inner level.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace LorleTec.Reports
{
	public class Group : IPersistable
	{
		/// <summary>
		/// Null for a top-level group; the change properties climb through it toward the outermost
		/// group.
		/// </summary>
		Group parentGroup;
		string groupKey="";
		List<Group> groups;
		List<Section> groupHeaders;
		List<Section> groupFooters;
		Report report;
		object currentGroupKeyValue;
		/// <summary>
		/// Starts true so a fresh group's headers count as changed before any key has been
		/// compared.
		/// </summary>
		bool isChangedForHeaders = true;
		bool isChangedForFooters = false;

		public Group (Report report) : this (report, null)
		{
		}

		public Group (Report report, Group parentGroup)
		{
			groups = new List<Group> ();
			groupHeaders = new List<Section> ();
			groupFooters = new List<Section> ();
			this.report = report;
			this.parentGroup = parentGroup;
		}

		/// <summary>
		/// Child groups update their own flags before this group's flags are set. With no more
		/// records, only the footer flag is raised and the header flag keeps its last value.
		/// Otherwise a key going from "A" to "B" raises both flags and stores "B", while an equal
		/// key clears both.
		/// </summary>
		internal void UpdateGroupKey(IStorage storage)
		{
			object value = Shared.EvaluateFormula (GroupKey);

			foreach (Group subgroup in groups) {
				subgroup.UpdateGroupKey(storage);
			}


			if (!storage.HasMoreRecords) {
				isChangedForFooters = true;
			}
			else if (!Object.Equals(currentGroupKeyValue, value)) {
				isChangedForHeaders = true;
				isChangedForFooters = true;
				currentGroupKeyValue = value;
			} else {
				isChangedForHeaders = false;
				isChangedForFooters = false;
			}

		}

		public IList<Section> GroupHeaders { get { return groupHeaders; } }
		public IList<Section> GroupFooters { get { return groupFooters; } }
		public IList<Group> Groups { get { return groups; } }

		internal void ResetState(IStorage storage)
		{
			// Stores the current key as the baseline, so a following UpdateGroupKey that sees the
			// same key reports no change.
			currentGroupKeyValue = Shared.EvaluateFormula (GroupKey);
			isChangedForHeaders = true;
			isChangedForFooters = false;
			foreach (Group subgroup in groups) {
				subgroup.ResetState (storage);
			}
		}
			
		public string GroupKey {
			get { return groupKey; }
			set { groupKey = value; }
		}

		internal bool IsChanged {
			get { 
				return IsChangedHeader || IsChangedFooter;
			}
		}

		internal bool IsChangedHeader {
			get { 
				// Example: the parent's key changes while this group's key stays equal; this
				// group's own flag is false, but the parent's flag makes the result true.
				return isChangedForHeaders || (parentGroup != null && parentGroup.IsChangedHeader);
			}
		}

		internal bool IsChangedFooter {
			get { 
				return isChangedForFooters || (parentGroup != null && parentGroup.IsChangedFooter);
			}
		}

		#region IPersistable implementation

		public void Load (XElement node)
		{
			try {
				try {
					GroupKey = Shared.AttributeValue(node, "group-key");
				} catch (Exception ex) {
					throw new ArgumentException ("Proprietà Name o Type mancante", ex);
				}

				// Iterazione su tutti i running-total
				var entries = node.Elements().Where(item => item.Name.LocalName=="running-total").ToList();
				foreach (var e in entries) {
					var running = new RunningTotal(report, this);
					running.Load (e);
					report.totals.Add (running);
				}

				// Iterazione su tutti i group
				var entries2 = node.Elements().Where(item => item.Name.LocalName=="group").ToList();
				foreach (var e in entries2) {
					var sub = new Group(report, this);
					sub.Load (e);
					groups.Add(sub);
				}

				// Iterazione su tutti le sezioni
				var entries3 = node.Elements().Where(item => item.Name.LocalName=="section").ToList();
				foreach (var e in entries3) {
					Section sec=null;
					SectionType type= SectionType.Undefined;
					try {
						// Section type names are matched without regard to case.
						type = (SectionType)Enum.Parse(typeof(SectionType), Shared.AttributeValue(e, "type").ToLower(), true);
					} catch (Exception) {
						throw new Exception (string.Format ("Tipo sezione non valido {0}", Shared.AttributeValue (e, "type").ToLower()));
					}

					switch (type) {
					case SectionType.Group_Header:
						sec = new GroupHeader (report, this);
						break;
					case SectionType.Detail:
						sec = new Detail(report, this);
						break;
					case SectionType.Group_Footer:
						sec = new GroupFooter(report, this);
						break;
					}

					sec.Load (e);
					switch (type) {
					case SectionType.Group_Header:
						groupHeaders.Add (sec);
						break;
					case SectionType.Detail:
						// The report keeps a single detail section, so a later detail element
						// replaces an earlier one.
						report.detail = sec;
						break;
					case SectionType.Group_Footer:
						groupFooters.Add(sec);
						break;
					}

				}
			} catch (Exception ex) {
				throw new Exception("Errore nel caricamento delle sezioni", ex);
			}
		}			

		#endregion
	}
}
