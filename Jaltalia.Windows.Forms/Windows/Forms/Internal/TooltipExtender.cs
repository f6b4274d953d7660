/*
 * Appends database metadata to the tooltips of bound editors, bar edit items, grid columns and
 * tree list columns when FormManager's ExtendTooltips is on. Each entry point gets a query helper
 * from a BindingSourceProxy data source whose item type is a business entity. It then looks up the
 * bound member as a database field and quietly stops if either is missing. The added text is the
 * field description, the table and column name, the type with its size, and the entity's full name
 * with the member.
 */
using System;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList.Columns;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework;
using static Jaltalia.Windows.Forms.EntitySupport.FormManager;

namespace Jaltalia.Windows.Forms.Internal
{
	internal static class TooltipExtender
	{
		internal static void Extend(Binding binding)
		{
			if (!ExtendTooltips)
				return;

			if (!(binding.Control is BaseEdit edit))
				return;

			var helper = GetHelper(binding.DataSource);

			if (helper == null)
				return;

			var field = GetField(helper, binding.BindingMemberInfo.BindingField);

			if (field == null)
				return;

			edit.ShowToolTips = true;

			var tip = edit.SuperTip;

			if (tip == null)
			{
				// A plain ToolTip is rewritten only when ToolTip itself is not data-bound, so a
				// bound tooltip is left to its binding.
				if (edit.DataBindings["ToolTip"] == null)
					edit.ToolTip = RewriteTooltip(helper, field, edit.ToolTip);
			}
			else
			{
				ExtendSuperTip(helper, field, tip);
			}
		}

		internal static void Extend(Binding binding, BarEditItem barEditItem)
		{
			if (!ExtendTooltips)
				return;

			var helper = GetHelper(binding.DataSource);

			if (helper == null)
				return;

			var field = GetField(helper, binding.BindingMemberInfo.BindingField);

			if (field == null)
				return;

			// A bar item without a SuperTip gets a new one, so its metadata always goes into a
			// SuperTip.
			var tip = barEditItem.SuperTip ?? (barEditItem.SuperTip = new SuperToolTip());

			ExtendSuperTip(helper, field, tip);
		}

		private static void ExtendSuperTip(IQueryHelper helper, IDbFieldInfo field, SuperToolTip tip)
		{
			// A separator is added only when the tip already has body text.
			if (!tip.GetBody().IsNullOrWhiteSpace())
				tip.Items.AddSeparator();

			tip.Items.Add(field.Description);
			tip.Items.Add(DataAccessContract.BuildElementName(field.TableIdentifier.Identifier, field.DbFieldName));
			tip.Items.Add(GetTypeString(field));
			tip.Items.Add(helper.EntityType.FullName + "." + field.MemberName);
		}

		internal static void Extend(GridColumn column)
		{
			if (!ExtendTooltips)
				return;

			var helper = GetHelper(column.View.GridControl.DataSource);

			if (helper == null)
				return;

			var field = GetField(helper, column.FieldName);

			if (field == null)
				return;

			column.ToolTip = RewriteTooltip(helper, field, column.ToolTip);

			if (!(column.View is GridView gridView))
				return;

			// Column header hints are switched on so the rewritten ToolTip is shown; only GridView
			// gets this setting here.
			gridView.OptionsHint.ShowColumnHeaderHints = true;
		}

		internal static void Extend(TreeListColumn column)
		{
			if (!ExtendTooltips)
				return;

			var helper = GetHelper(column.TreeList.DataSource);

			if (helper == null)
				return;

			var field = GetField(helper, column.FieldName);

			if (field == null)
				return;

			column.ToolTip = RewriteTooltip(helper, field, column.ToolTip);
		}

		private static string RewriteTooltip(IQueryHelper helper, IDbFieldInfo field, string tooltip)
		{
			// Capacity is the existing length plus 100 characters of headroom; each call appends
			// to whatever text is already there.
			var sb = new StringBuilder((tooltip?.Length ?? 0) + 100);

			if (!tooltip.IsNullOrWhiteSpace())
				sb.AppendLine(tooltip);

			sb.AppendLine(field.Description);
			sb.Append(field.TableIdentifier.Identifier).Append('.').AppendLine(field.DbFieldName);
			sb.Append(GetTypeString(field)).AppendLine();
			sb.Append(helper.EntityType.FullName).Append('.').Append(field.MemberName);

			return sb.ToString();
		}

		private static IQueryHelper GetHelper(object dataSource)
		{
			var binding = dataSource as BindingSourceProxy;

			if (binding == null || !binding.CanConnect)
				return null;

			try
			{
				var type = ((Gui.IBindingSource)binding).ListItemType;

				// Non-entity item types and non-fatal exceptions while reading the item type both
				// yield null, so tooltip extension is skipped instead of failing.
				return type != null && typeof(IBusinessEntity).IsAssignableFrom(type) ? QueryHelper.GetHelper(type) : null;
			}
			catch (Exception ex) when (!ex.IsFatal())
			{
				return null;
			}
		}

		private static IDbFieldInfo GetField(IQueryHelper helper, string memberName) => helper?.GetMemberInformation(memberName) as IDbFieldInfo;

		private static string GetTypeString(IDbFieldInfo field)
		{
			var size = string.Empty;

			// Size suffix example: Length 10 and Scale 2 give " (10.2)", Length 10 with Scale 0
			// gives " (10)", and Length 0 adds nothing.
			if (field.Length > 0)
			{
				size = $" ({field.Length}";

				if (field.Scale > 0)
					size += $".{field.Scale}";

				size += ")";
			}

			return TypeDisplayHelper.GetShortTypeName(field.FieldType) + size;
		}
	}
}
