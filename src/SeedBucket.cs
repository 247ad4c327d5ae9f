/*
 * Serializable test setups, each naming a progression of buckets that pair an attempt threshold
 * with candidate seeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SeedBucketTest
{
    public string testName;
    public List<SeedBucket> progression;
}

[Serializable]
public class SeedBucket
{
    public int attemptThreshold;
    public List<int> seedChoices;
}
