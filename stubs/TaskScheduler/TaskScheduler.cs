// Stand-in for the TaskScheduler package (Microsoft.Win32.TaskScheduler), whose TaskService needs
// the Windows Task Scheduler service: only TaskService.Instance and NewTaskFromFile, which reads
// the task XML into a TaskDefinition and registers nothing.
using System.IO;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService
    {
        public static TaskService Instance { get; } = new TaskService();

        public TaskDefinition NewTaskFromFile(string xmlFile)
        {
            return new TaskDefinition { XmlText = File.ReadAllText(xmlFile) };
        }
    }

    public class TaskDefinition
    {
        public string XmlText { get; set; }
    }
}
