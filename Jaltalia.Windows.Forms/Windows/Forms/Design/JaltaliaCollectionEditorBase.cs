namespace Jaltalia.Windows.Forms.Design
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel.Design;
   using System.Diagnostics.CodeAnalysis;
   using System.Drawing;
   using System.Linq;
   using System.Reflection;
   using System.Windows.Forms;

   using Jaltalia.Annotations;
   using Jaltalia.Reflection;

   /// <summary>
   /// Abstract base class representing a collection editor for <see cref="Jaltalia"/> collections.
   /// </summary>
   public abstract class JaltaliaCollectionEditorBase : CollectionEditor
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="JaltaliaCollectionEditorBase"/> class.
      /// </summary>
      /// <param name="type">The type of the collection for this editor to edit.</param>
      protected JaltaliaCollectionEditorBase(Type type)
         : base(type)
      {
      }

      /// <summary>
      /// Creates a new form to display and edit the current collection.
      /// </summary>
      /// <returns>
      /// A <see cref="T:System.ComponentModel.Design.CollectionEditor.CollectionForm"/> to provide as the user interface for editing the collection.
      /// </returns>
      protected override CollectionForm CreateCollectionForm()
      {
         // Replaces the standard collection form with a single text box holding one item per line.
         return new JaltaliaCollectionForm(this);
      }

      /// <summary>
      /// Converts the specified array items to strings.
      /// </summary>
      /// <param name="items">The items.</param>
      /// <returns>
      /// An array of strings that represent the specified items.
      /// </returns>
      [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Want to use string combiner.")]
      // ReSharper disable once ParameterTypeCanBeEnumerable.Global
      protected abstract IEnumerable<String> ItemsToStrings(Object[] items);

      /// <summary>
      /// Converts the specified strings to an array of value objects. If the set of strings match the original value objects, the original objects are returned.
      /// </summary>
      /// <param name="strings">The strings that represent the value objects to create.</param>
      /// <param name="orgItems">The original value objects before editing.</param>
      /// <returns>An array of created or original value objects.</returns>
      protected abstract IEnumerable<Object> StringsToItems(String[] strings, Object[] orgItems);

      /// <summary>
      /// Gets the Help topic to display for the editor when the Help button or <PRE>F1</PRE> is selected.
      /// </summary>
      /// <returns>
      /// The Help topic to display for the editor. The default is a null reference (Nothing in Visual Basic), which indicates that no Help topic is associated with the editor.
      /// </returns>
      protected override String HelpTopic => "net.ComponentModel.IntegerCollectionEditor";

      /// <summary>
      /// Gets or sets the form caption.
      /// </summary>
      /// <value>The form caption.</value>
      protected String Caption { get; set; }

      /// <summary>
      /// Gets or sets the form instruction.
      /// </summary>
      /// <value>The form instruction.</value>
      protected String Instruction { get; set; }

      /// <summary>
      /// GUI form for this editor.
      /// </summary>
      protected class JaltaliaCollectionForm : CollectionForm
      {
         /// <summary>
         /// Built lazily on first use and then reused for every form.
         /// </summary>
         private static Func<String, String> getString;

         private readonly JaltaliaCollectionEditorBase editor;
         private readonly Button cancelButton = new Button();
         private readonly Button helpButton = new Button();
         private readonly Label instruction = new Label();
         private readonly Button okButton = new Button();
         private readonly TextBox textEntry = new TextBox();

         /// <summary>
         /// Initializes a new instance of the <see cref="JaltaliaCollectionForm"/> class.
         /// </summary>
         /// <param name="editor">The editor to attach to.</param>
         public JaltaliaCollectionForm(CollectionEditor editor)
            : base(editor)
         {
            // Throws InvalidCastException for any other editor type. It must be set before
            // InitializeComponent, which reads Caption and Instruction from it.
            this.editor = (JaltaliaCollectionEditorBase)editor;
            InitializeComponent();
         }

         /// <summary>
         /// Gets the string.
         /// </summary>
         /// <param name="name">The name.</param>
         /// <returns>String.</returns>
         protected static String GetString(String name)
         {
            if (getString == null)
            {
               // Reads the dialog's captions from the internal resource class of the assembly that
               // defines CollectionEditor. With throwOnError set to true, a missing type throws
               // instead of yielding null.
               var typeDef = typeof(CollectionEditor).Assembly.GetType("System.Design.SR", true);
               // First throws InvalidOperationException if no public one-parameter GetString
               // exists.
               var methodInfo = typeDef.GetMethods().First(method => method.Name == "GetString" && method.GetParameters().Length == 1);
               getString = methodInfo.CreateDelegate<Func<String, String>>();
            }

            return getString(name);
         }

         private void textEntry_keyDown(Object sender, KeyEventArgs e)
         {
            // Escape inside the multiline text box cancels the dialog through the cancel button.
            if (e.KeyCode == Keys.Escape)
            {
               cancelButton.PerformClick();
               e.Handled = true;
            }
         }

         private void Form_HelpRequested(Object sender, HelpEventArgs e)
         {
            editor.ShowHelp();
         }

         private void HelpButton_click(Object sender, EventArgs e)
         {
            editor.ShowHelp();
         }

         /// <summary>
         /// Initializes the components.
         /// </summary>
         [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Only many coupling, it's okay.")]
         protected virtual void InitializeComponent()
         {
            instruction.Location = new Point(4, 7);
            instruction.Size = new Size(422, 14);
            instruction.TabIndex = 0;
            instruction.TabStop = false;
            instruction.Text = editor.Instruction ?? GetString("IntegerCollectionEditorInstruction");

            textEntry.Location = new Point(4, 22);
            textEntry.Size = new Size(422, 244);
            textEntry.TabIndex = 0;
            textEntry.Text = "";
            textEntry.AcceptsTab = false;
            textEntry.AcceptsReturn = true;
            textEntry.AutoSize = false;
            textEntry.Multiline = true;
            textEntry.ScrollBars = ScrollBars.Both;
            textEntry.WordWrap = false;
            textEntry.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textEntry.KeyDown += textEntry_keyDown;

            okButton.Location = new Point(185, 274);
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 1;
            okButton.Text = GetString("IntegerCollectionEditorOKCaption");
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.Click += OKButton_click;

            cancelButton.Location = new Point(264, 274);
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = GetString("IntegerCollectionEditorCancelCaption");
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;

            helpButton.Location = new Point(343, 274);
            helpButton.Size = new Size(75, 23);
            helpButton.TabIndex = 3;
            helpButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            helpButton.Text = GetString("IntegerCollectionEditorHelpCaption");

            Location = new Point(7, 7);
            Text = editor.Caption ?? GetString("IntegerCollectionEditorTitle");
            AcceptButton = okButton;
            AutoScaleMode = AutoScaleMode.Font;
            AutoScaleDimensions = new SizeF(6, 13);
            CancelButton = cancelButton;
            ClientSize = new Size(429, 307);
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(300, 200);

            helpButton.Click += HelpButton_click;
            HelpRequested += Form_HelpRequested;

            Controls.Clear();

            // ReSharper disable once CoVariantArrayConversion
            Controls.AddRange(new Control[] { instruction, textEntry, okButton, cancelButton, helpButton });
         }

         private void OKButton_click(Object sender, EventArgs e)
         {
            var oldItems = Items;
            // Each line becomes one item. Blank lines are dropped rather than turned into empty
            // items.
            var newItems = editor.StringsToItems(textEntry.Text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries), oldItems);

            // Array Equals is reference equality, so only the exact original array counts as
            // unchanged. The dialog then closes as cancelled and nothing is written back.
            if (oldItems.Equals(newItems))
            {
               DialogResult = DialogResult.Cancel;
            }
            else
            {
               Items = newItems.ToArray();
            }
         }

         /// <summary>
         /// Raises the EditValueChanged event.
         /// </summary>
         protected override void OnEditValueChanged()
         {
            // One item per line, using the same separator the OK handler splits on.
            textEntry.Text = editor.ItemsToStrings(Items).ToString<String>(Environment.NewLine);
         }
      }
   }
}
