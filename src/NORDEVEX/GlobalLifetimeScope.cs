/*
 * Configures the root dependency container. It marks this scope as the root and registers one
 * scene EntityPropProvider under its interfaces: the only one if exactly one exists, otherwise the
 * first whose name starts with GLOBAL_. If none matches, nothing is registered.
 */
using System;
using System.Linq;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class GlobalLifetimeScope : CoreLifetimeScope
    {
        protected override void Configure(IContainerBuilder builder)
        {
            print("GlobalLifetimeScope init " + _Instance);
            _RootInstance = this;
            EntityPropProvider prop = null;
            var lst = FindObjectsOfType<EntityPropProvider>();
            if (lst.Length == 1)
            {
                prop = lst[0];
            }
            else
            {
                prop = lst.ToList().Find(x => x.name.StartsWith("GLOBAL_"));
            }
            if (prop != null)
            {
                builder.RegisterInstance(prop).AsImplementedInterfaces();
            }
        }
    }

}
