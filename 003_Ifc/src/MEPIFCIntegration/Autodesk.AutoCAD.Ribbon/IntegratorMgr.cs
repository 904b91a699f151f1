/*
 * Runs a ribbon button's command text in the active AutoCAD document, so each button only needs
 * its CommandParameter set.
 */
using System;
using System.Windows.Input;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.Windows;

using System.Windows.Controls;
using System.Windows;

namespace MEPIFCIntegration
{
    public class RibbonButtonCommandHandler : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
	        // The ribbon passes the clicked button as the parameter, and anything else is ignored.
	        // The text is sent with the document activated and the command echoed.
	        RibbonButton button = parameter as RibbonButton;
	        if (button != null)
		        Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.SendStringToExecute ((string) button.CommandParameter, true, false, true);
	    }
    }

}
