using BeldeLix.Console.Solution.Util;
#region Using Directives

using System;
using System.Windows.Forms;
using BeldeLix.Console.Util;
using BeldeLix.Console.Reusables;

using BeldeLix.Console.EntryPoint;

using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm.Ressources;
using BeldeLix.Console.GUIComponents.Forms;
using BeldeLix.Console.Resources.Configuration;
using static BeldeLix.Console.Solution.ResultPanes.ResultPanesCST;
using BeldeLix.Console.Solution.Trees;

using BeldeLix.Console.Solution.ResultPanes;
using System.Diagnostics.Eventing.Reader;
using BeldeLix.Console.GUIComponents;
using BeldeLix.Console.Comm.Ressources.Resources.Comm;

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
    MAINTENANCE

  }
}
