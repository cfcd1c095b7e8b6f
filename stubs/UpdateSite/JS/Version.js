// Stand-in for the version file of SonoSaver's download site (JS/Version.js): File > Check for update reads the version between the first two double-quote marks.
var version = "1.1.0";
