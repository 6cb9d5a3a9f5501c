/*
 * Attribute holding one integer execution order, set by its constructor.
 */
using UnityEngine;

namespace BELVILIX.ExecutionOrder
{
	public class ExecutionOrder : System.Attribute
	{
		public int executionOrder;

		public ExecutionOrder(int executionOrder)
		{
			this.executionOrder = executionOrder;
		}

	}
}
