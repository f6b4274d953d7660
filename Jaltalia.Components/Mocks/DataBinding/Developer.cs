/*
 * Editable test entity that exposes four fixed member infos and a list of read-only members. Tests
 * change that list through MarkPropertyAsReadOnly and MarkPropertyAsEditable. Each change raises
 * DataChanged, and AddReadOnlyProperties copies the current read-only members into the caller's
 * collection, so a binding can query them again after the event. The listener and reference
 * methods of the interface do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Jaltalia.ComponentModel;
using Jaltalia.Internal;

namespace Jaltalia.Mocks.DataBinding
{
	public sealed class Developer : IGuiEditable
	{
		#region Constructors

		public Developer()
		{
		}

		#endregion

		#region Public properties

		public SortableBindingList<String> ProgrammingLanguages { get; } =
			new SortableBindingList<string>();

		#endregion

		#region Internal fields

		/// <summary>
		/// These infos are static, so every Developer instance hands out the same objects.
		/// </summary>
		internal static readonly IMemberInfo SkillMemberInfo = new MemberInfoMock("Skill");

		internal static readonly IMemberInfo FreakLevelMemberInfo = new MemberInfoMock("FreakLevel");

		internal static readonly IMemberInfo FavoriteProgrammingLanguageMemberInfo = new MemberInfoMock("FavoriteProgrammingLanguage");
		internal static readonly IReferenceMemberInfo ProgrammingLanguagesInfo = new ReferenceMemberInfoMock("ProgrammingLanguages");

		#endregion

		#region Private fields

		private readonly List<IMemberInfo> readOnlyMembers = new List<IMemberInfo>();

		#endregion

		#region Internal methods

		internal void MarkPropertyAsReadOnly(IMemberInfo member)
		{
			// There is no duplicate check: marking a member twice adds it twice, and one later
			// MarkPropertyAsEditable call removes only one of the entries.
			readOnlyMembers.Add(member);

			FireDataChanged();
		}

		internal void MarkPropertyAsEditable(IMemberInfo member)
		{
			// Removing a member that is not in the list changes nothing but still raises
			// DataChanged.
			readOnlyMembers.Remove(member);

			FireDataChanged();
		}

		#endregion

		#region Public methods

		public void AddProgrammingLanguage(string language)
		{
			ProgrammingLanguages.Add(language);
		}

		#endregion

		#region IGuiEditable Members

		public void AddReadOnlyProperties(ICollection<IMemberInfo> properties)
		{
			if (properties == null)
			{
				throw new ArgumentNullException(nameof(properties));
			}

			foreach (var member in readOnlyMembers)
			{
				properties.Add(member);
			}
		}

		[SuppressMessage("Design", "CA1024:Use properties where appropriate")]
		public IEnumerable<IMemberInfo> GetAllMembers()
		{
			yield return SkillMemberInfo;
			yield return FreakLevelMemberInfo;
			yield return FavoriteProgrammingLanguageMemberInfo;
			yield return ProgrammingLanguagesInfo;
		}

		public bool IsReadOnly { get; internal set; }

		private void FireDataChanged()
		{
			DataChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler? DataChanged;

		void IGuiEditable.AddWasDeletedListener(IGuiEditableList list)
		{
		}

		void IGuiEditable.RemoveWasDeletedListener(IGuiEditableList list)
		{
		}

		void IGuiEditable.SetReference(IGuiEditable? entity, string bindingName)
		{
		}

		#endregion
	}
}
