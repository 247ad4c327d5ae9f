/*
 * The join options a new group is created with; NimbleBridge_GroupCreateParams carries it.
 */
public struct NimbleBridge_GroupJoinOptions
{
}
