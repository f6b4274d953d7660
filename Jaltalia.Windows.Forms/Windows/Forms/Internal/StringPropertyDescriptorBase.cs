/*
 * Base for string-typed property descriptors with no backing storage: reads give null, writes are
 * ignored and reset throws. CanResetValue is false, so callers that check it never reach
 * ResetValue.
 */
using System;
using System.ComponentModel;

namespace Jaltalia.Windows.Forms.Internal
{
	internal abstract class StringPropertyDescriptorBase : PropertyDescriptor
	{
		public StringPropertyDescriptorBase(string name)
			: base(name, null) { }

		public override object GetValue(object component) => null;

		public override void SetValue(object component, object value) { }

		public override bool CanResetValue(object component) => false;

		public override Type ComponentType => typeof(object);

		public override bool IsReadOnly => false;

		public override Type PropertyType => typeof(string);

		public override void ResetValue(object component)
		{
			throw new NotSupportedException();
		}

		public override bool ShouldSerializeValue(object component) => true;
	}
}
