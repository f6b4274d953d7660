/*
 * Error category enum whose single member, InvalidOperation, has the explicit value 7.
 */
using System;
using KEC = Jaltalia.Diagnostics.JaltaliaErrorCategory;
using static System.String;

namespace Jaltalia.Diagnostics
{
    public enum JaltaliaErrorCategory
    {
        InvalidOperation = 7
    }
}
