// Part of the DevExpress stand-in (stubs/DevExpress): not a DevExpress type. Under Windows PDFsharp draws with the
// Windows fonts by itself; elsewhere it needs a font resolver, and the program's own PDF code (the price offer
// PdfGenerator, PdfGeneratorManuel) sets none. Every screen of the program loads this assembly before it draws a PDF,
// so on loading it installs the stand-in's resolver (PdfFontResolver: the machine's TrueType files) unless the program
// set one. No DevExpress code is used.
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace DevExpress.XtraPrinting
{
    internal static class PdfFontsOnLoad
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            PdfFontResolver.Ensure();
        }
    }
}
