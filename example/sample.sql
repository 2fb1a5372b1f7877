-- Sample model database (SQLite) for the map example: a small sewer network (collection system, CS: msm_*)
-- and a small water distribution network (WD: mw_*), coordinates in metres (x 500000-501000, y 6200000-6201000).
-- Every table has MUID, Active and a WKB column "Geometry", declared POLYGON, LINESTRING or (points) BLOB: a point
-- column is not declared POINT since Mono.Data.Sqlite reads any declared type containing "INT" as an integer;
-- numbers are DOUBLE, not REAL, which it reads as single precision.
-- Load it with LANNOLOR.Welrilio.DataModule.SQLite.SqliteDataSource.CreateDatabaseFromScript(script, file):
-- that loader provides the SQL functions GeomFromText(wkt) (WKT to WKB) and ConnectionLine(a, b)
-- (line from the centre of a to the nearest point of b) used below.

-- Coded values of fields (shown as names in labels and the attribute dialog).
CREATE TABLE m_Domain (TableName TEXT, FieldName TEXT, Value INTEGER, Name TEXT);
INSERT INTO m_Domain VALUES
  ('msm_Node', 'TypeNo', 1, 'Manhole'), ('msm_Node', 'TypeNo', 2, 'Basin'), ('msm_Node', 'TypeNo', 3, 'Outlet'), ('msm_Node', 'TypeNo', 5, 'Soakaway'),
  ('msm_CatchCon', 'TypeNo', 1, 'Node'), ('msm_CatchCon', 'TypeNo', 2, 'Link'), ('msm_CatchCon', 'TypeNo', 3, 'Link, distributed'),
  ('msm_LoadPoint', 'LoadConnectionTypeNo', 1, 'Node'), ('msm_LoadPoint', 'LoadConnectionTypeNo', 2, 'Link'),
  ('m_Station', 'LocationType', 1, 'Node'), ('m_Station', 'LocationType', 2, 'Link'), ('m_Station', 'LocationType', 3, 'Pump'),
  ('m_Station', 'LocationType', 4, 'Weir'), ('m_Station', 'LocationType', 5, 'Orifice'), ('m_Station', 'LocationType', 6, 'Valve'),
  ('mw_DemAlloc', 'ConnectionTypeNo', 1, 'Junction'), ('mw_DemAlloc', 'ConnectionTypeNo', 2, 'Pipe');

-- ---------------------------------------------------------------- collection system (CS)
CREATE TABLE msm_Node (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry BLOB,
  TypeNo INTEGER DEFAULT 1, GroundLevel DOUBLE, InvertLevel DOUBLE, Diameter DOUBLE);
INSERT INTO msm_Node (MUID, Geometry, TypeNo, GroundLevel, InvertLevel, Diameter) VALUES
  ('Node_1', GeomFromText('POINT(500100 6200400)'), 1, 12.0, 9.5, 1.0),
  ('Node_2', GeomFromText('POINT(500200 6200380)'), 1, 11.8, 9.1, 1.0),
  ('Node_3', GeomFromText('POINT(500300 6200350)'), 1, 11.5, 8.6, 1.25),
  ('Node_4', GeomFromText('POINT(500400 6200300)'), 2, 11.0, 8.0, 5.0),
  ('Node_5', GeomFromText('POINT(500500 6200250)'), 1, 10.6, 7.6, 1.25),
  ('Node_6', GeomFromText('POINT(500600 6200200)'), 3, 10.0, 7.0, NULL),
  ('Node_7', GeomFromText('POINT(500200 6200250)'), 1, 11.6, 9.0, 1.0),
  ('Node_8', GeomFromText('POINT(500300 6200200)'), 1, 11.2, 8.7, 1.0),
  ('Node_9', GeomFromText('POINT(500450 6200150)'), 1, 10.8, 8.1, 1.0),
  ('Node_10', GeomFromText('POINT(500150 6200100)'), 5, 11.9, 10.0, 2.0);

CREATE TABLE msm_Link (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING,
  _FromNodeID TEXT, _ToNodeID TEXT, UpLevel DOUBLE, DwLevel DOUBLE, Length DOUBLE, Diameter DOUBLE, Enabled INTEGER DEFAULT 1);
INSERT INTO msm_Link (MUID, Geometry, _FromNodeID, _ToNodeID, UpLevel, DwLevel, Diameter) VALUES
  ('Link_1', GeomFromText('LINESTRING(500100 6200400, 500200 6200380)'), 'Node_1', 'Node_2', 9.5, 9.1, 0.3),
  ('Link_2', GeomFromText('LINESTRING(500200 6200380, 500260 6200375, 500300 6200350)'), 'Node_2', 'Node_3', 9.1, 8.6, 0.4),
  ('Link_3', GeomFromText('LINESTRING(500300 6200350, 500400 6200300)'), 'Node_3', 'Node_4', 8.6, 8.0, 0.5),
  ('Link_4', GeomFromText('LINESTRING(500200 6200250, 500300 6200200)'), 'Node_7', 'Node_8', 9.0, 8.7, 0.3),
  ('Link_5', GeomFromText('LINESTRING(500300 6200200, 500300 6200350)'), 'Node_8', 'Node_3', 8.7, 8.6, 0.3),
  ('Link_6', GeomFromText('LINESTRING(500450 6200150, 500500 6200250)'), 'Node_9', 'Node_5', 8.1, 7.6, 0.4),
  ('Link_7', GeomFromText('LINESTRING(500300 6200200, 500380 6200160, 500450 6200150)'), 'Node_8', 'Node_9', 8.7, 8.1, 0.3),
  ('Link_8', GeomFromText('LINESTRING(500300 6200200, 500390 6200190, 500450 6200150)'), 'Node_8', 'Node_9', 8.7, 8.1, 0.2);

CREATE TABLE msm_Weir (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING,
  _FromNodeID TEXT, _ToNodeID TEXT, CrestLevel DOUBLE, Enabled INTEGER DEFAULT 1);
INSERT INTO msm_Weir (MUID, Geometry, _FromNodeID, _ToNodeID, CrestLevel) VALUES
  ('Weir_1', GeomFromText('LINESTRING(500400 6200300, 500500 6200250)'), 'Node_4', 'Node_5', 9.0);

CREATE TABLE msm_Pump (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING,
  _FromNodeID TEXT, _ToNodeID TEXT, Capacity DOUBLE, Enabled INTEGER DEFAULT 1);
INSERT INTO msm_Pump (MUID, Geometry, _FromNodeID, _ToNodeID, Capacity) VALUES
  ('Pump_1', GeomFromText('LINESTRING(500500 6200250, 500600 6200200)'), 'Node_5', 'Node_6', 0.15);

CREATE TABLE msm_Valve (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING,
  _FromNodeID TEXT, _ToNodeID TEXT, Enabled INTEGER DEFAULT 1);
INSERT INTO msm_Valve (MUID, Geometry, _FromNodeID, _ToNodeID) VALUES
  ('Valve_1', GeomFromText('LINESTRING(500450 6200150, 500600 6200200)'), 'Node_9', 'Node_6');

CREATE TABLE msm_Orifice (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING,
  _FromNodeID TEXT, _ToNodeID TEXT, Diameter DOUBLE, Enabled INTEGER DEFAULT 1);
INSERT INTO msm_Orifice (MUID, Geometry, _FromNodeID, _ToNodeID, Diameter) VALUES
  ('Orifice_1', GeomFromText('LINESTRING(500200 6200250, 500200 6200380)'), 'Node_7', 'Node_2', 0.2);

CREATE TABLE msm_CurbInlet (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING,
  _FromNodeID TEXT, _ToNodeID TEXT, Enabled INTEGER DEFAULT 1);
INSERT INTO msm_CurbInlet (MUID, Geometry, _FromNodeID, _ToNodeID) VALUES
  ('CurbInlet_1', GeomFromText('LINESTRING(500100 6200400, 500200 6200250)'), 'Node_1', 'Node_7');

CREATE TABLE msm_Catchment (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry POLYGON,
  Area DOUBLE, Persons INTEGER, ModelAImpArea DOUBLE, ModelBAIFlat DOUBLE, ModelBAISteep DOUBLE, ModelBAPLarge DOUBLE,
  ModelBAPMedium DOUBLE, ModelBAPSmall DOUBLE, ModelC1EffectiveArea DOUBLE, ModelC2ImperviousArea DOUBLE, RdiiArea DOUBLE);
INSERT INTO msm_Catchment (MUID, Geometry, Area, Persons, ModelAImpArea, ModelBAIFlat, ModelBAISteep, ModelBAPLarge, ModelBAPMedium, ModelBAPSmall, ModelC1EffectiveArea, ModelC2ImperviousArea, RdiiArea) VALUES
  ('Catchment_1', GeomFromText('POLYGON((500030 6200420, 500170 6200420, 500170 6200520, 500030 6200520, 500030 6200420))'), 14000, 120, 0.40, 0.2, 0.1, 0.3, 0.2, 0.2, 5600, 5600, 0.0),
  ('Catchment_2', GeomFromText('POLYGON((500120 6200270, 500260 6200270, 500260 6200360, 500120 6200360, 500120 6200270))'), 12600, 80, 0.35, 0.2, 0.1, 0.3, 0.2, 0.2, 4410, 4410, 0.0),
  ('Catchment_3', GeomFromText('POLYGON((500250 6200390, 500380 6200390, 500400 6200480, 500250 6200480, 500250 6200390))'), 12600, 150, 0.55, 0.3, 0.1, 0.3, 0.2, 0.1, 6930, 6930, 0.0);

-- Catchment connections: the line is drawn by the triggers from the catchment to its node (TypeNo 1) or link.
CREATE TABLE msm_CatchCon (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING,
  CatchID TEXT, TypeNo INTEGER DEFAULT 1, NodeID TEXT, LinkID TEXT);
CREATE TRIGGER msm_CatchCon_Line_Insert AFTER INSERT ON msm_CatchCon BEGIN
  UPDATE msm_CatchCon SET Geometry = ConnectionLine((SELECT Geometry FROM msm_Catchment WHERE MUID = NEW.CatchID),
    CASE WHEN NEW.TypeNo = 1 THEN (SELECT Geometry FROM msm_Node WHERE MUID = NEW.NodeID) ELSE (SELECT Geometry FROM msm_Link WHERE MUID = NEW.LinkID) END)
  WHERE MUID = NEW.MUID;
END;
CREATE TRIGGER msm_CatchCon_Line_Update AFTER UPDATE OF CatchID, TypeNo, NodeID, LinkID ON msm_CatchCon BEGIN
  UPDATE msm_CatchCon SET Geometry = ConnectionLine((SELECT Geometry FROM msm_Catchment WHERE MUID = NEW.CatchID),
    CASE WHEN NEW.TypeNo = 1 THEN (SELECT Geometry FROM msm_Node WHERE MUID = NEW.NodeID) ELSE (SELECT Geometry FROM msm_Link WHERE MUID = NEW.LinkID) END)
  WHERE MUID = NEW.MUID;
END;
INSERT INTO msm_CatchCon (MUID, CatchID, TypeNo, NodeID, LinkID) VALUES
  ('CatchCon_1', 'Catchment_1', 1, 'Node_1', NULL),
  ('CatchCon_2', 'Catchment_2', 2, NULL, 'Link_4'),
  ('CatchCon_3', 'Catchment_3', 1, 'Node_3', NULL);

CREATE TABLE msm_LoadPoint (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry BLOB,
  LoadConnectionTypeNo INTEGER, NodeId TEXT, LinkId TEXT, StartChainage DOUBLE, EndChainage DOUBLE, LoadCategoryNo TEXT, Discharge DOUBLE);
INSERT INTO msm_LoadPoint (MUID, Geometry, LoadConnectionTypeNo, NodeId, LinkId, StartChainage, EndChainage, LoadCategoryNo, Discharge) VALUES
  ('LoadPoint_1', GeomFromText('POINT(500320 6200330)'), 1, 'Node_3', NULL, NULL, NULL, '1', 0.002),
  ('LoadPoint_2', GeomFromText('POINT(500250 6200215)'), 2, NULL, 'Link_4', 20, 60, '1', 0.001),
  ('LoadPoint_3', GeomFromText('POINT(500550 6200300)'), NULL, NULL, NULL, NULL, NULL, '2', 0.004);

-- Load point connections (display only): from each connected load point to its node or link.
CREATE VIEW msm_LoadPointConnection AS
  SELECT lp.MUID AS MUID, lp.Active AS Active,
    ConnectionLine(lp.Geometry, CASE lp.LoadConnectionTypeNo WHEN 1 THEN (SELECT Geometry FROM msm_Node WHERE MUID = lp.NodeId)
      ELSE (SELECT Geometry FROM msm_Link WHERE MUID = lp.LinkId) END) AS Geometry,
    lp.MUID AS LoadPointId, CASE lp.LoadConnectionTypeNo WHEN 1 THEN lp.NodeId ELSE lp.LinkId END AS LocationId
  FROM msm_LoadPoint lp WHERE lp.LoadConnectionTypeNo IN (1, 2);

-- Stations (both models): LocationType 1 node, 2 link, 3 pump, 4 weir, 5 orifice, 6 valve.
CREATE TABLE m_Station (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry BLOB,
  LocationType INTEGER, LocationID TEXT, Description TEXT);
INSERT INTO m_Station (MUID, Geometry, LocationType, LocationID, Description) VALUES
  ('Station_1', GeomFromText('POINT(500420 6200330)'), 1, 'Node_4', 'Basin level'),
  ('Station_2', GeomFromText('POINT(500330 6200260)'), 2, 'Link_5', 'Flow meter'),
  ('Station_3', GeomFromText('POINT(500700 6200880)'), 1, 'Junction_3', 'Pressure logger');

-- Station connections (display only): from each station to its location.
CREATE VIEW m_StationCon AS
  SELECT s.MUID AS MUID, s.Active AS Active,
    ConnectionLine(s.Geometry, CASE s.LocationType
      WHEN 1 THEN COALESCE((SELECT Geometry FROM msm_Node WHERE MUID = s.LocationID), (SELECT Geometry FROM mw_Junction WHERE MUID = s.LocationID))
      WHEN 2 THEN COALESCE((SELECT Geometry FROM msm_Link WHERE MUID = s.LocationID), (SELECT Geometry FROM mw_Pipe WHERE MUID = s.LocationID))
      WHEN 3 THEN (SELECT Geometry FROM msm_Pump WHERE MUID = s.LocationID)
      WHEN 4 THEN (SELECT Geometry FROM msm_Weir WHERE MUID = s.LocationID)
      WHEN 5 THEN (SELECT Geometry FROM msm_Orifice WHERE MUID = s.LocationID)
      WHEN 6 THEN (SELECT Geometry FROM msm_Valve WHERE MUID = s.LocationID) END) AS Geometry,
    s.MUID AS StationID, s.LocationID AS LocationID
  FROM m_Station s WHERE s.LocationID IS NOT NULL;

-- Boundary conditions: TypeNo is the boundary kind (1 rainfall on catchments, 7 load point discharge,
-- 9 inflow to node, 10 inflow to link, 12 outlet water level); ConnectionTypeNo the scope
-- (1 whole table, 2 selection list ListName, 3 one item, 5 load category).
CREATE TABLE msm_BBoundary (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1,
  TypeNo INTEGER, ConnectionTypeNo INTEGER, ListName TEXT, CatchID TEXT, LoadCategoryNo TEXT, NodeID TEXT, LinkID TEXT);
INSERT INTO msm_BBoundary (MUID, TypeNo, ConnectionTypeNo, ListName, CatchID, LoadCategoryNo, NodeID, LinkID) VALUES
  ('Rainfall_1', 1, 1, NULL, '', NULL, NULL, NULL),
  ('Wastewater_1', 7, 5, NULL, NULL, '1', NULL, NULL),
  ('Inflow_1', 9, 3, NULL, NULL, NULL, 'Node_1', NULL),
  ('Inflow_2', 10, 2, 'UpperLinks', NULL, NULL, NULL, ''),
  ('Outlet_1', 12, 3, NULL, NULL, NULL, 'Node_6', NULL);

-- Selection lists used by boundaries.
CREATE TABLE m_Selection (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, SelectionID TEXT, TableName TEXT, ItemMUID TEXT);
INSERT INTO m_Selection (MUID, SelectionID, TableName, ItemMUID) VALUES
  ('Selection_1', 'UpperLinks', 'msm_Link', 'Link_1'),
  ('Selection_2', 'UpperLinks', 'msm_Link', 'Link_2');

-- ---------------------------------------------------------------- water distribution (WD)
CREATE TABLE mw_Junction (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry BLOB, Elevation DOUBLE, Demand DOUBLE);
INSERT INTO mw_Junction (MUID, Geometry, Elevation, Demand) VALUES
  ('Junction_1', GeomFromText('POINT(500200 6200900)'), 30.0, 0.0),
  ('Junction_2', GeomFromText('POINT(500400 6200900)'), 28.0, 0.5),
  ('Junction_3', GeomFromText('POINT(500600 6200900)'), 27.0, 1.0),
  ('Junction_4', GeomFromText('POINT(500800 6200800)'), 25.0, 1.5),
  ('Junction_5', GeomFromText('POINT(500500 6200750)'), 26.0, 0.8),
  ('Junction_6', GeomFromText('POINT(500900 6200650)'), 24.0, 0.3);

CREATE TABLE mw_Tank (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry BLOB, BottomLevel DOUBLE, MaxLevel DOUBLE);
INSERT INTO mw_Tank (MUID, Geometry, BottomLevel, MaxLevel) VALUES
  ('Tank_1', GeomFromText('POINT(500050 6200950)'), 40.0, 48.0);

CREATE TABLE mw_Pump (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry BLOB, Capacity DOUBLE);
INSERT INTO mw_Pump (MUID, Geometry, Capacity) VALUES
  ('Pump_1', GeomFromText('POINT(500300 6200900)'), 0.05);

CREATE TABLE mw_Valve (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry BLOB, Setting DOUBLE);
INSERT INTO mw_Valve (MUID, Geometry, Setting) VALUES
  ('Valve_1', GeomFromText('POINT(500700 6200850)'), 1.0);

CREATE TABLE mw_Pipe (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING,
  _FromNodeID TEXT, _ToNodeID TEXT, Diameter DOUBLE, Length DOUBLE, Enabled INTEGER DEFAULT 1);
INSERT INTO mw_Pipe (MUID, Geometry, _FromNodeID, _ToNodeID, Diameter) VALUES
  ('Pipe_1', GeomFromText('LINESTRING(500050 6200950, 500200 6200900)'), 'Tank_1', 'Junction_1', 0.3),
  ('Pipe_2', GeomFromText('LINESTRING(500200 6200900, 500300 6200900)'), 'Junction_1', 'Pump_1', 0.3),
  ('Pipe_3', GeomFromText('LINESTRING(500300 6200900, 500400 6200900)'), 'Pump_1', 'Junction_2', 0.3),
  ('Pipe_4', GeomFromText('LINESTRING(500400 6200900, 500600 6200900)'), 'Junction_2', 'Junction_3', 0.25),
  ('Pipe_5', GeomFromText('LINESTRING(500600 6200900, 500700 6200850)'), 'Junction_3', 'Valve_1', 0.2),
  ('Pipe_6', GeomFromText('LINESTRING(500700 6200850, 500800 6200800)'), 'Valve_1', 'Junction_4', 0.2),
  ('Pipe_7', GeomFromText('LINESTRING(500400 6200900, 500450 6200800, 500500 6200750)'), 'Junction_2', 'Junction_5', 0.2),
  ('Pipe_8', GeomFromText('LINESTRING(500500 6200750, 500800 6200800)'), 'Junction_5', 'Junction_4', 0.15),
  ('Pipe_9', GeomFromText('LINESTRING(500800 6200800, 500900 6200650)'), 'Junction_4', 'Junction_6', 0.15);

-- Demand allocations: ConnectionTypeNo 1 to a junction, 2 to a pipe.
CREATE TABLE mw_DemAlloc (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry BLOB,
  ConnectionTypeNo INTEGER, JunctionID TEXT, PipeID TEXT, Demand DOUBLE);
INSERT INTO mw_DemAlloc (MUID, Geometry, ConnectionTypeNo, JunctionID, PipeID, Demand) VALUES
  ('DemAlloc_1', GeomFromText('POINT(500620 6200950)'), 1, 'Junction_3', NULL, 0.4),
  ('DemAlloc_2', GeomFromText('POINT(500430 6200760)'), 2, NULL, 'Pipe_7', 0.2),
  ('DemAlloc_3', GeomFromText('POINT(500850 6200900)'), NULL, NULL, NULL, 0.1);

-- Demand allocation connections (display only).
CREATE VIEW mw_DemAllocConn AS
  SELECT d.MUID AS MUID, d.Active AS Active,
    ConnectionLine(d.Geometry, CASE d.ConnectionTypeNo WHEN 1 THEN (SELECT Geometry FROM mw_Junction WHERE MUID = d.JunctionID)
      ELSE (SELECT Geometry FROM mw_Pipe WHERE MUID = d.PipeID) END) AS Geometry,
    d.MUID AS DemAllocID
  FROM mw_DemAlloc d WHERE d.ConnectionTypeNo IN (1, 2);

CREATE TABLE mw_PumpStation (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry POLYGON, Description TEXT);
INSERT INTO mw_PumpStation (MUID, Geometry, Description) VALUES
  ('PumpStation_1', GeomFromText('POLYGON((500260 6200930, 500340 6200930, 500340 6200990, 500260 6200990, 500260 6200930))'), 'Booster station');

-- Pump station connections: the line is drawn by the triggers from the station to its pump.
CREATE TABLE mw_PumpStationConn (MUID TEXT PRIMARY KEY, Active INTEGER DEFAULT 1, Geometry LINESTRING, PumpStationID TEXT, PumpID TEXT);
CREATE TRIGGER mw_PumpStationConn_Line_Insert AFTER INSERT ON mw_PumpStationConn BEGIN
  UPDATE mw_PumpStationConn SET Geometry = ConnectionLine((SELECT Geometry FROM mw_PumpStation WHERE MUID = NEW.PumpStationID),
    (SELECT Geometry FROM mw_Pump WHERE MUID = NEW.PumpID)) WHERE MUID = NEW.MUID;
END;
CREATE TRIGGER mw_PumpStationConn_Line_Update AFTER UPDATE OF PumpStationID, PumpID ON mw_PumpStationConn BEGIN
  UPDATE mw_PumpStationConn SET Geometry = ConnectionLine((SELECT Geometry FROM mw_PumpStation WHERE MUID = NEW.PumpStationID),
    (SELECT Geometry FROM mw_Pump WHERE MUID = NEW.PumpID)) WHERE MUID = NEW.MUID;
END;
INSERT INTO mw_PumpStationConn (MUID, PumpStationID, PumpID) VALUES ('PumpStationConn_1', 'PumpStation_1', 'Pump_1');
