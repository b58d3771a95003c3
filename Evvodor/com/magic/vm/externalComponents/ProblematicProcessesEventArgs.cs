/*
 * Event data listing the names of problematic processes; the list field starts as null.
 */
using System;
using System.Collections.Generic;

namespace evranex.com.magic.vm.externalComponents
{
	public class ProblematicProcessesEventArgs : EventArgs
	{
		public List<string> ProblematicProcessNames;
	}
}
