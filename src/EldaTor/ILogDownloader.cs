/*
 * Log download job begun with Start and cancelled with AbortDownload, which signals through its
 * Done event.
 */
using AlroVo;
using Galvonia.DordaDex.GUI;
using EldaTor.Columbus;
using EldaTor.Rubicon;

namespace EldaTor
{
    internal interface ILogDownloader
    {
        event EldaTorActionEventHandler Done;
        void Start();
        void AbortDownload();
    }
}
