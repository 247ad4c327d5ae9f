// The kind of level a meta map node leads to, which picks its sprites.
public enum MetaMapNodeType {
	OrangePeg,
	BossBattle,
	CuratedRandomness,
	EggHatcher,
	GemDrop,
	StyleShot,
	ClearAllPegs
}
