/*
 * Base for menus that keep the command interface passed to the constructor and two image paths set
 * by the setters. The two menu handlers are empty virtual hooks that subclasses override.
 */
using System;

namespace EldaTor
{
    class MenuBase
    {
        protected GALVONIA.ZalmetroDRV.OMCmdSequences.ICommands _cmds;
        /// <summary>
        /// Starts empty rather than null, so an image path is readable before setImageA is called.
        /// </summary>
        protected String _imageA = "";
        protected String _imageB = "";
        public MenuBase (GALVONIA.ZalmetroDRV.OMCmdSequences.ICommands cmds)
        {
            _cmds = cmds;
        }
        protected virtual void handleTopLevelMenu()
        {
            
        }
        public virtual void handleMenu(int level)
        {

        }
        public void setImageA(String path)
        {
            _imageA = path; 
        }
        public void setImageB(String path)
        {
            _imageB = path;
        }

    }



}
