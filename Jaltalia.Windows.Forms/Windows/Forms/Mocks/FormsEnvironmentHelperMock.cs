/*
 * Replaces the static FormsEnvironmentHelper.Instance on construction and restores the captured
 * instance on Dispose, so tests can fake screen bounds within a using scope.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jaltalia.Windows.Forms.Diagnostics;
using Jaltalia.Windows.Forms.Diagnostics.Internal;

namespace Jaltalia.Windows.Forms.Mocks
{
    public sealed class FormsEnvironmentHelperMock : IFormsEnvironmentHelper, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the instance before
        /// it is replaced.
        /// </summary>
        private readonly IFormsEnvironmentHelper real = FormsEnvironmentHelper.Instance;

        public FormsEnvironmentHelperMock(IList<Rectangle>? allScreenBounds = null)
        {
            // Null falls back to the real screen bounds. Nested mocks must be disposed in reverse
            // order, since each restores what it captured.
            AllScreenBounds = allScreenBounds ?? real.AllScreenBounds;

            FormsEnvironmentHelper.Instance = this;
        }

        public IList<Rectangle> AllScreenBounds { get; }
        
        public void Dispose()
        {
            FormsEnvironmentHelper.Instance = real;
        }

        public bool IsPseudoForm(object? form)
        {
            return false;
        }
    }
}
