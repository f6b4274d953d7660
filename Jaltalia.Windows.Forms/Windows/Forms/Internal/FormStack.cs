/*
 * Keeps each form together with the owner it had when pushed; TryPop on an empty stack returns a
 * pair of nulls.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Internal
{
	internal sealed class FormStack
	{
		private readonly Stack<(Form form, Form owner)> stack = new Stack<(Form, Form)>(2);


		internal void Push(Form form) => stack.Push((form, form?.Owner));

		internal (Form form, Form owner) TryPop() => stack.Count > 0 ? stack.Pop() : default;
	}
}
