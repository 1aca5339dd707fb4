/*
 * Mutable field bag for one session result, defaulting to zeros, minimum dates and an Unknown
 * module. Session_Result_Overview's other constructor copies its fields.
 */
using System;
using LitJson;

/// <summary>
/// Use for fetching session results within an app
/// </summary>
public class Session_Result_Overview_Fake
{

		public int gamePoints;
		public DateTime startDT;
		public DateTime endDT;
		public float correctPercent;
		public int level;
		public GlobalConst.HA_TrainModule trainModule;


		public Session_Result_Overview_Fake()
		{
				gamePoints = 0;
				startDT = DateTime.MinValue;
				endDT = DateTime.MinValue; ;
				correctPercent = 0;
				level = 0;
				trainModule = GlobalConst.HA_TrainModule.Unknown;
		}

}
