-- Source of data/database.db (built by data.targets with the sqlcipher command). The key is the
-- passcode 001_TALDARENWriter/src/SQLiteHelper.cs passes to sqlite_connect.
PRAGMA key = '<db-passcode>';
-- NAME is the BaseSeries/InheritSeries name in config.xml; ARCH is compared with Global.MCU_ARCH;
-- VDDTYPE bit i offers Global.POWER[i]; CRCTYPE 2 selects the type-2 verify CRC.
CREATE TABLE TABLE_SERIES (ID INTEGER PRIMARY KEY, NAME TEXT, ARCH TEXT, CRAFTS TEXT, EEBITNUM INTEGER, VDDTYPE INTEGER, CRCTYPE INTEGER);
INSERT INTO TABLE_SERIES VALUES
 (1, 'TCF8A', 'EDGCMS', 'FLASH', 8, 23, 1),
 (2, 'TCF8B', 'TALDAREN80', 'FLASH', 8, 23, 2),
 (3, 'T51F', 'MCU51', 'FLASH', 8, 23, 1),
 (4, 'TARM3', 'ARM', 'FLASH', 8, 21, 1);
-- The MCU tables named in data/system.info. Pins are chip pin numbers; sizes in bytes;
-- EE_START_ADDR is hex text (the EE address in a .hex file).
CREATE TABLE TABLE_MCU (MCU_NAME TEXT PRIMARY KEY, MCU_TYPE INTEGER, MCU_SERIES INTEGER, MCU_PINNUM INTEGER, MCU_PINVCC INTEGER, MCU_PINGND INTEGER, MCU_PINDAT INTEGER, MCU_PINCLK INTEGER, MCU_ROM_SIZE INTEGER, MCU_EEPROM_SIZE INTEGER, EE_START_ADDR TEXT);
INSERT INTO TABLE_MCU VALUES
 ('TC8F2611', 2611, 1, 8, 1, 8, 7, 6, 4096, 256, '4200'),
 ('TC8F2613', 2613, 1, 14, 1, 14, 13, 12, 8192, 256, '4200'),
 ('TC8F2711', 2711, 1, 20, 1, 20, 19, 18, 16384, 256, '4200'),
 ('TC80F1311', 1311, 2, 8, 1, 8, 7, 6, 2048, 0, '0'),
 ('TC80F1321', 1321, 2, 16, 1, 16, 15, 14, 4096, 128, '4200'),
 ('T51F3201', 3201, 3, 16, 16, 8, 1, 2, 8192, 512, '2000'),
 ('T51F3431', 3431, 3, 20, 20, 10, 12, 11, 16384, 1024, '4000'),
 ('T51F3461', 3461, 3, 28, 28, 14, 16, 15, 32768, 1024, '8000');
CREATE TABLE TABLE_MCU_ARM AS SELECT * FROM TABLE_MCU WHERE 0;
INSERT INTO TABLE_MCU_ARM VALUES
 ('TM3F030F4', 3030, 4, 20, 16, 15, 19, 20, 16384, 0, '0'),
 ('TM3F051K8', 3051, 4, 32, 1, 32, 23, 24, 65536, 0, '0'),
 ('TM3F103C8', 3103, 4, 48, 48, 47, 34, 37, 65536, 0, '0');
