/*
 * Builds the climb out of numbered platforms: Start makes StartPlatforms of them, and
 * GenerateNextPlatforms keeps StartPlatforms more beyond the one reached. Each platform goes to a
 * free spot among PlatformPositions, chosen in wrap-around order from a random start, where
 * FreeSpaceCollider overlaps nothing. A platform may carry spikes, and may come with a wall-spike
 * object placed the same way.
 */
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    public LevelPlatform PlatformObject;
    public GameObject WallSpikesObject;
    public GameObject Spikes;
    public int SpikeChance;
    public int WallSpikeChance;
    public LayerMask CheckBoundLayer;

    public Transform[] PlatformPositions;
    public Transform[] WallSpikesPositions;

    public Collider FreeSpaceCollider;
    public int StartPlatforms;

    private Collider[] _results;
    /// <summary>
    /// Number for the next platform, one more than the highest platform built so far.
    /// </summary>
    private int _maxPlatform;

    private void Start()
    {
        _results = new Collider[12];
        _maxPlatform = 1;

        for (int i = 0; i < StartPlatforms; i++)
        {
            GenerateNextPlatform();
        }
    }

    public void GenerateNextPlatforms(int currentPlatform)
    {
        // For example, with StartPlatforms 5 and currentPlatform 3 this builds until _maxPlatform
        // is 9, so platforms up to 8 exist; lower numbers build nothing.
        while (_maxPlatform <= currentPlatform + StartPlatforms)
        {
            GenerateNextPlatform();
        }
    }

    public void GenerateNextPlatform()
    {
        var startIndex = Random.Range(0, PlatformPositions.Length);
        var i = startIndex;

        Transform nextPosition;
        do
        {
            // Candidates are tried in wrap-around order after a random start, stopping at the
            // first free one; if none is free, the loop ends back at the start index and uses that
            // spot anyway.
            i++;
            nextPosition = PlatformPositions[i % PlatformPositions.Length];
        } while (i % PlatformPositions.Length != startIndex && DoesCollideWithExistingPlatform(nextPosition.position));

        var obj = Instantiate(PlatformObject, nextPosition.position, Quaternion.identity);

        // The integer Random.Range excludes its upper bound, so 0 to 99 are drawn and SpikeChance
        // works as a percentage.
        if (Random.Range(0, 100) < SpikeChance)
        {
            // The integer range gives a local x from -3 to 3.
            var position = new Vector3(Random.Range(-3, 4), 0.5f, 0);
            var spikes = Instantiate(Spikes, Vector3.zero, Quaternion.identity, obj.transform);
            spikes.transform.localPosition = position;
        }

        obj.PlatformNumber = _maxPlatform;
        // Moving the generator to the new platform also shifts any candidate transforms parented
        // to it before the next call.
        transform.position = nextPosition.position;
        _maxPlatform++;


        if (Random.Range(0, 100) < WallSpikeChance)
        {
            startIndex = Random.Range(0, WallSpikesPositions.Length);
            i = startIndex;

            do
            {
                i++;
                nextPosition = WallSpikesPositions[i % WallSpikesPositions.Length];
            } while (i % WallSpikesPositions.Length != startIndex && DoesCollideWithExistingPlatform(nextPosition.position));

            var wallSpikesObj = Instantiate(WallSpikesObject, Vector3.zero, Quaternion.identity);
            // With no parent, this local position equals the world position.
            wallSpikesObj.transform.localPosition = nextPosition.position;
        }
    }

    private bool DoesCollideWithExistingPlatform(Vector3 position)
    {
        // Gathers at most 12 colliders on CheckBoundLayer within 20 units, then tests each
        // returned one for actual overlap with FreeSpaceCollider placed at the candidate.
        var length = Physics.OverlapSphereNonAlloc(position, 20, _results, CheckBoundLayer);

        for (var i = 0; i < length; i++)
        {
            var otherCollider = _results[i];

            if (Physics.ComputePenetration(FreeSpaceCollider, position, Quaternion.identity, otherCollider, otherCollider.transform.position, Quaternion.identity, out _, out _))
            {
                return true;
            }
        }

        return false;
    }
}
