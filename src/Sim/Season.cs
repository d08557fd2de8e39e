/*
 * Lists the four seasons, valued 0 to 3 from Spring to Winter.
 */
using CampingManager.Content;

namespace CampingManager.Sim;

public enum Season { Spring, Summer, Autumn, Winter }
