/*
 * Keeps a list of servlet instances for one servlet interface and request type, and picks the one
 * that handles a given request. The constructor registers with the implementation inspector, which
 * later calls InspectTypes with discovered types. InspectTypes creates an instance of each
 * matching concrete type, or closes a matching open generic type over the request's type
 * arguments. GetServlet asks every stored servlet whether it can handle the request and returns
 * the single strongest claim. Both methods work on the shared list under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jaltalia.Internal;

namespace Jaltalia.Messaging.Internal
{
    internal abstract class ServletProviderBase<TServlet, TRequest> : IInterfaceImplementationInspectionListener
        where TServlet : class, IServletBase<TRequest>
        where TRequest : IRequestBase
    {
        private List<TServlet>? servlets;
        private readonly object syncRoot = new();

        /// <summary>
        /// EnsureInitialized creates the list on first use; callers access it while holding
        /// syncRoot.
        /// </summary>
        private List<TServlet> Servlets => LazyInitializer.EnsureInitialized(ref this.servlets);

        protected ServletProviderBase()
        {
            // The list stays empty until the inspector calls InspectTypes on this listener.
            InterfaceImplementationInspector<IServletBase>.Instance.RegisterListener(this);
        }

        /// <summary>
        /// Picks the servlet that claims the request most strongly: a mock before a responsible
        /// servlet before a fallback. Two servlets with the same top claim are ambiguous.
        /// </summary>
        internal TServlet GetServlet(TRequest request)
        {
            List<(TServlet Servlet, ServletResponsibility Responsibility)> candidates;
            lock (this.syncRoot)
            {
                // CanHandle runs once per servlet, inside the lock. ToList copies the claims, so
                // choosing the winner needs no lock.
                candidates = this.Servlets.Select(servlet => (servlet, servlet.CanHandle(request)))
                    .Where(candidate => candidate.Item2 != ServletResponsibility.IsNotResponsible).ToList();
            }

            if (candidates.Count == 0)
                throw new InvalidOperationException(string.Format(ComponentErrors.InterfaceImplementationNotFound, typeof(TServlet)));

            // Max compares the enum's underlying values. With claims of Low, High and High, best
            // is High and two servlets match, which throws with both type names.
            var best = candidates.Max(candidate => candidate.Responsibility);
            var matches = candidates.Where(candidate => candidate.Responsibility == best).ToList();
            if (matches.Count > 1)
                throw new InvalidOperationException(string.Format(ComponentErrors.InterfaceImplementationIsAmbigouos, typeof(TServlet), matches.Count, best)
                    + string.Join(", ", matches.Select(match => match.Servlet.GetType().FullName)));

            return matches[0].Servlet;
        }

        void IInterfaceImplementationInspectionListener.InspectTypes(IEnumerable<Type> types)
        {
            Type interfaceType = typeof(TServlet);
            Type interfaceGenericTypeDefinition = interfaceType.GetGenericTypeDefinition();
            Type[] actionTypeArguments = interfaceType.GetGenericArguments();
            Type[] requestTypeArguments = typeof(TRequest).GetGenericArguments();
            // Only non-abstract types with a public parameterless constructor pass, because
            // Activator creates them without arguments.
            types = types.Where((Type type) => !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null);

            lock (this.syncRoot)
            {
                foreach (Type my_type in types)
                {
                    // A closed type that already implements the servlet interface is instantiated
                    // directly.
                    if (interfaceType.IsAssignableFrom(my_type))
                    {
                        TServlet servlet = (TServlet)Activator.CreateInstance(my_type);
                        this.Servlets.Add(servlet);
                    }
                    else if (my_type.ContainsGenericParameters && requestTypeArguments.Length != 0 && my_type.GetGenericArguments().Length == requestTypeArguments.Length)
                    {
                        foreach (Type implemented in my_type.GetInterfaces())
                        {
                            // The interface must share TServlet's generic definition, and its
                            // first argument must be built from the same generic definition as
                            // TServlet's first argument.
                            if (implemented.IsGenericType && interfaceGenericTypeDefinition == implemented.GetGenericTypeDefinition() && actionTypeArguments[0].IsGenericType)
                            {
                                Type actionGenericTypeDefinition = actionTypeArguments[0].GetGenericTypeDefinition();
                                Type implementedGenericTypeDefinition = implemented.GetGenericArguments()[0];
                                if (implementedGenericTypeDefinition.IsGenericType)
                                {
                                    implementedGenericTypeDefinition = implementedGenericTypeDefinition.GetGenericTypeDefinition();
                                    if (actionGenericTypeDefinition == implementedGenericTypeDefinition)
                                    {
                                        // The open type is closed over TRequest's own arguments.
                                        // For example, Handler<T> implementing the servlet
                                        // interface over Req<T>, with TRequest Req<int>, yields a
                                        // Handler<int> instance.
                                        TServlet servlet = (TServlet)Activator.CreateInstance(my_type.MakeGenericType(requestTypeArguments));
                                        this.Servlets.Add(servlet);
                                        // Stops after the first matching interface, so one type
                                        // adds at most one servlet per call.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
