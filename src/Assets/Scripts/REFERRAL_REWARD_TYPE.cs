/*
 * Referral reward kinds and their display strings. The int codes 0 and 1 go through the enum to
 * "SUBSCRIPTION DAYS" or "ACES", and any other code or enum value throws ArgumentException.
 */
using System;

public enum REFERRAL_REWARD_TYPE
{
	SUBSCRIPTION,
	ACES
}

public static class REFERRAL_REWARD_TYPEMethods
{
	public static string Value(int rewardType)
	{
		switch (rewardType) {
		case 0: return Value(REFERRAL_REWARD_TYPE.SUBSCRIPTION);
		case 1: return Value(REFERRAL_REWARD_TYPE.ACES);
		default: throw new ArgumentException("incorrect value " + rewardType, "rewardType");
		}
	}

	public static string Value(REFERRAL_REWARD_TYPE rewardType)
	{
		switch (rewardType) {
		case REFERRAL_REWARD_TYPE.SUBSCRIPTION: return "SUBSCRIPTION DAYS";
		case REFERRAL_REWARD_TYPE.ACES: return "ACES";
		default: throw new ArgumentException("incorrect value " + rewardType, "rewardType");
		}
	}
}
