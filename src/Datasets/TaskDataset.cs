/*
 * Adds only an identifier to the task filter fields.
 */
using AutoMate.Plugins.Email.Filters;

namespace AutoMate.Plugins.Email.Datasets
{
	public class TaskDataset : TaskFilter
	{
		public string Id { get; set; }
	}
}
