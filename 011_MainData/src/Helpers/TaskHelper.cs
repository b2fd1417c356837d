using System;
using System.Reflection;
using Microsoft.Win32.TaskScheduler;

namespace MainData.Helpers
{
    /// <summary>
    /// Keeps a Windows scheduled task that starts the running program at each logon. Throws
    /// PlatformNotSupportedException off Windows, where there is no Task Scheduler.
    /// </summary>
    public static class TaskHelper
    {
        public static bool TaskExists(string name)
        {
            using (var service = Open())
            {
                return service.GetTask(name) != null;
            }
        }

        /// <summary>Points the task at the running program and at logon again.</summary>
        public static void EditTask(string name)
        {
            using (var service = Open())
            {
                Task task = service.GetTask(name);
                Register(service, name, task.Definition.RegistrationInfo.Description, task.Definition);
            }
        }

        public static void AddTask(string name, string description)
        {
            using (var service = Open())
            {
                Register(service, name, description, service.NewTask());
            }
        }

        private static TaskService Open()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new PlatformNotSupportedException("There is no Task Scheduler on this system.");
            }
            return new TaskService();
        }

        private static void Register(TaskService service, string name, string description, TaskDefinition definition)
        {
            definition.RegistrationInfo.Description = description;
            definition.Triggers.Clear();
            definition.Triggers.Add(new LogonTrigger());
            definition.Actions.Clear();
            definition.Actions.Add(new ExecAction(Assembly.GetEntryAssembly().Location));
            service.RootFolder.RegisterTaskDefinition(name, definition);
        }
    }
}
