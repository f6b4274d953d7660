using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace Jaltalia.Windows.Forms
{
    /// <summary>
    /// Finds controls at any depth below a container, not only its direct children.
    /// </summary>
    public static class ControlAnalyzer
    {
        /// <summary>
        /// Alle Controls vom Typ <typeparamref name="TControl"/>, die im gegebenen <paramref name="container"/> enthalten sind und dem <paramref name="predicate"/> genügen.
        /// </summary>
        /// <typeparam name="TControl">Der Typ des zu findenden Controls.</typeparam>
        /// <param name="container">Enthält die Controls, die analysiert werden sollen.</param>
        /// <param name="predicate">Bestimmt, welche Controls zurückgegeben werden sollen.</param>
        /// <returns>Die gefundenen Controls.</returns>
        [ContractAnnotation("container:null => stop; predicate:null => stop")]
        private static IEnumerable<TControl> GetControlsCore<TControl>(Control container, Func<TControl, bool> predicate) where TControl : Control
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            // Arguments are checked here eagerly, before any lazy enumeration starts.
            return new ControlEnumerator<TControl>(predicate).GetControls(container);
        }

        public static IEnumerable<Control> GetControls(Control container, Func<Control, bool> predicate)
        {
            return GetControlsCore(container, predicate);
        }

        public static IEnumerable<TControl> GetControlsOfType<TControl>(this Control container) where TControl : Control
        {
            return GetControlsCore<TControl>(container, dummy => true);
        }

        public static IEnumerable<TControl> GetControlsOfType<TControl>(this Control container, Func<TControl, bool> predicate) where TControl : Control
        {
            return GetControlsCore(container, predicate);
        }

        private sealed class ControlEnumerator<TControl> where TControl : Control
        {
            private readonly Func<TControl, bool> predicate;

            internal ControlEnumerator(Func<TControl, bool> predicate)
            {
                this.predicate = predicate;
            }

            internal IEnumerable<TControl> GetControls(Control container)
            {
                // Recurses into every child, whether or not it matches; Union drops duplicates, so
                // each control appears at most once.
                return container.Controls.OfType<TControl>().Where(predicate).Union(container.Controls.Cast<Control>().SelectMany(GetControls));
            }
        }
    }
}
