/*
 * Declares a parameterless, void task callback delegate and a task state enum with explicit
 * numeric values.
 */
using System;
using System.Windows.Forms;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Solution
{
    public delegate void UserTask();

    internal enum TaskState
    {
        notStarted = 0,
        processing = 1,
        completed = 2,
        aborted = 3
    }
}
