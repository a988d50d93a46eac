/*
 * Abstract base joining the create, refresh and destroy contracts for one view GameObject.
 */
using UnityEngine;

namespace Walkthrough2D
{
	public abstract class ViewBuilder : ViewCreator, ViewRefresher, ViewDestroyer
	{
		public abstract GameObject createdView { get; }

		public abstract void Create();

		public abstract void Refresh();

		public abstract void Destroy();
	}
}
