/*
 * Lists the kinds of screen that solution result panes use. The file holds no other logic.
 */
#region Using Directives

using System;
using System.Windows.Forms;


using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Resources.Configuration;

using BeldeLix.Console.Solution.ResultPanes;
using System.Diagnostics.Eventing.Reader;

using BeldeLix.Console.Comm;
using log4net.Core;

#endregion Using Directives


namespace BeldeLix.Console.Solution.ResultPanes
{
  public enum SolutionScreenType
  {
    SOLUTION
    ,
    RUNTIMES
    ,
    SYRACUSES
    ,
    LINKED
    ,
    SCRIPTS
    ,
    FOLDERS
    ,
    PROPERTIES
    ,
    /// <summary>
    /// Values are implicit and count up from zero in order, so SOLUTION is 0 and MAINTENANCE is 7.
    /// </summary>
    MAINTENANCE

  }
}
