/*
 * Checks each non-abstract type in the loaded assemblies that reference this library by running a
 * TypeValidator on it. All messages, including type-load failures, go into one shared
 * StringBuilder. Execute throws a single InvalidOperation exception with the whole text only after
 * every assembly has been inspected, so one run reports every problem.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Jaltalia.PersistenceFramework.Validation.Internal
{
    internal sealed class ValidatorValidator
    {
        private static readonly string ThisAssemblyName = typeof(ValidatorValidator).Assembly.GetName().Name!;
        private readonly StringBuilder errors = new StringBuilder();

        internal void Execute()
        {
            // check referenced assembly for unvalidated entities.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == ThisAssemblyName));
            // Only assemblies already loaded into the current AppDomain are checked, matched by
            // the simple name of this assembly.
            foreach (var assembly in assemblies)
            {
                this.InspectAssembly(assembly);
            }

            if (errors.Length > 0)
            {
                throw ExceptionBuilder.InvalidOperation(errors.ToString());
            }
        }

        private void InspectAssembly(Assembly assembly)
        {
            // Interfaces and static classes are abstract too, so they are skipped.
            foreach (var type in TryLoadTypes(assembly).Where(type => !type.IsAbstract))
            {
                new TypeValidator(errors, type).Execute();
            }
        }

        private Type[] TryLoadTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                errors.AppendLine(ex.ToString(true)).AppendLine();
                foreach (var loaderException in ex.LoaderExceptions?.OfType<Exception>() ?? Array.Empty<Exception>())
                {
                    errors.Append(loaderException.ToString(true)).AppendLine();
                }

                // A failed load still adds its messages, so Execute throws even though none of
                // that assembly's types get validated.
                return Type.EmptyTypes;
            }
        }
    }
}
