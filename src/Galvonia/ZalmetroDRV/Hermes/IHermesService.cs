/*
 * Two service contracts. Every Hermes service reports its service type, decodes raw command blocks
 * and raises ReceivedCommandBlock. The macros service adds macro and printer-macro resource paths,
 * running macros and printer macros, and loading forms.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Utils.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes
{
    internal interface IMacros : IHermesService, IDisposable
    {
        void SetMacroResourcePath(String path);
        void SetPrinterMacroResourcePath(String path);
        void RunMacro(int macroID);
        void RunPrinterMacro(int macroID);
        void LoadForm(int formID);
    }
    internal interface IHermesService : IDisposable
    {
        HermesService ServiceType { get; }
        bool DecodeReceivedComandBlock(RawCommandBlock commandBlock);
        event EventHandler<ReceivedCommandBlockEventArgs> ReceivedCommandBlock;
    }
}
