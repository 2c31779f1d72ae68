/*
 * Four urgency levels, Lazy, Normal, Urgent and Leap, valued 0 to 3 in that order.
 */
using System;

public enum EAIIntentionUrgency
{
	Lazy,
	Normal,
	Urgent,
	Leap
}
