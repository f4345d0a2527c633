namespace Zalnonex.Platform {
    // Where a ScrollPanel places content that is shorter than the panel (auto sits a little above the middle).
    public enum ScrollPanelVerticalAlign {
        auto = 0,
        top,
        middle,
        bottom
    }
}
