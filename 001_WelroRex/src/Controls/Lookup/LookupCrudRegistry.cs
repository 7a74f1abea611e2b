using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelroRex.Controls.Lookup;

/// <summary>
/// Controls katmanından uygulama katmanındaki CRUD formlarına erişim için registry.
/// Uygulama başlangıcında handler'lar register edilir,
/// LookupEdit Yeni/Duzenle butonlari bu registry üzerinden form açar.
/// </summary>
public static class LookupCrudRegistry
{
    internal class CrudHandlers
    {
        public Func<Form, int?> NewHandler { get; set; }
        public Func<Form, int, int?> EditHandler { get; set; }
    }

    /// <summary>
    /// There is one entry per entity type, keyed by typeof(T).
    /// </summary>
    private static readonly Dictionary<Type, CrudHandlers> _handlers = new();

    public static void Register<T>(Func<Form, int?> newHandler, Func<Form, int, int?> editHandler) where T : class
    {
        // Registering the same type again replaces the earlier handlers.
        _handlers[typeof(T)] = new CrudHandlers
        {
            NewHandler = newHandler,
            EditHandler = editHandler
        };
    }

    internal static CrudHandlers GetHandlers<T>() where T : class
    {
        // An unregistered type gives null, so callers must check before opening a form.
        _handlers.TryGetValue(typeof(T), out var handlers);
        return handlers;
    }
}
