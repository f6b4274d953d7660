/*
 * Every method here has an empty body. Calling one does nothing at run time beyond naming the type
 * or type argument in code.
 */
using System;

namespace Jaltalia.Internal
{
    public static class ReferenceBinder
    {
        public static void Bind(Type type)
        {
        }

        public static void Bind<T>()
        {
        }
    }

    public static class ReferenceBinder<T>
    {
        public static void Bind()
        {
        }
    }
}
